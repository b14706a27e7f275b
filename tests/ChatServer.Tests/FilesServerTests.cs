using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using ChatServer;
using ESBasic.Security;
using ESFramework;
using ESFramework.Boost.NetworkDisk;
using ESPlus.Application.CustomizeInfo;
using ESPlus.Rapid;
using ESPlus.Serialization;
using TalkBase;
using Xunit;

namespace ChatServer.Tests
{
    /// <summary>The server's side of offline files and of the network disk, where a receiver refuses or a request names nothing there.</summary>
    public class FilesServerTests : IDisposable, ICustomizeHandler
    {
        private readonly Server server = new Server(ChatStore.Load(Path.Combine(AppContext.BaseDirectory, "data.json")));
        private readonly TalkHandlers handlers;
        private readonly IRapidPassiveEngine alice = RapidEngineFactory.CreatePassiveEngine();
        private readonly ConcurrentQueue<Tuple<int, byte[]>> information = new ConcurrentQueue<Tuple<int, byte[]>>();

        public FilesServerTests()
        {
            this.handlers = new TalkHandlers(this.server);
            this.server.Start(0);
            this.alice.Initialize("10001", SecurityHelper.MD5String2("alice123"), "127.0.0.1", this.server.Port, this);
        }

        public void Dispose()
        {
            this.alice.Close();
            this.server.Stop();
        }

        public void HandleInformation(string sourceUserID, ClientType clientType, int informationType, byte[] info)
        {
            this.information.Enqueue(Tuple.Create(informationType, info));
        }

        private static void WaitUntil(Func<bool> condition)
        {
            for (DateTime deadline = DateTime.Now.AddSeconds(10); !condition(); Thread.Sleep(20))
            {
                Assert.True(DateTime.Now < deadline, "Timed out.");
            }
        }

        private OperationResult Query(int type, NDiskContract contract)
        {
            return CompactPropertySerializer.Default.Deserialize<OperationResult>(this.alice.CustomizeOutter.Query(type, CompactPropertySerializer.Default.Serialize(contract)), 0);
        }

        [Fact]
        public void AnOfflineFileRefusedByItsReceiver_IsNoMoreKept_AndItsSenderHearsItWasNotTaken()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllText(path, "agenda");
            string projectID;
            this.alice.FileOutter.BeginSendFile("10003", path, Comment4OfflineFile.BuildComment("10003", "10001", Guid.NewGuid().ToString()), null, out projectID);
            WaitUntil(() => this.handlers.OfflineFileNames("10003").Count == 1);
            File.Delete(path);

            IRapidPassiveEngine carol = RapidEngineFactory.CreatePassiveEngine();
            carol.Initialize("10003", SecurityHelper.MD5String2("carol123"), "127.0.0.1", this.server.Port, null);
            carol.FileOutter.FileRequestReceived += p => carol.FileOutter.RejectFile(p.ProjectID);
            carol.CustomizeOutter.Send(this.handlers.InfoTypes.GetOfflineFile, null);
            WaitUntil(() => this.information.Any(i => i.Item1 == this.handlers.InfoTypes.OfflineFileResultNotify));
            OfflineFileResultNotifyContract result = CompactPropertySerializer.Default.Deserialize<OfflineFileResultNotifyContract>(this.information.Single(i => i.Item1 == this.handlers.InfoTypes.OfflineFileResultNotify).Item2, 0);
            Assert.Equal(new object[] { "10003", Path.GetFileName(path), false }, new object[] { result.AccepterID, result.FileName, result.Accept });
            Assert.Empty(this.handlers.OfflineFileNames("10003"));
            carol.Close();
        }

        [Fact]
        public void DiskRequestsForWhatIsNotThere_FailWithTheReason_AndTheDiskGoesWhenTheServerStops()
        {
            SharedDirectory missing = CompactPropertySerializer.Default.Deserialize<SharedDirectory>(this.alice.CustomizeOutter.Query(NDiskInfoTypes.GetSharedDirectory, CompactPropertySerializer.Default.Serialize(new NDiskContract { Path = "none/" })), 0);
            Assert.False(missing.Valid);
            OperationResult rename = this.Query(NDiskInfoTypes.Rename, new NDiskContract { Path = null, IsFile = true, Name = "a.txt", NewName = "b.txt" });
            Assert.False(rename.Succeed);
            Assert.NotEmpty(rename.ErrorMessage);
            Assert.False(this.Query(NDiskInfoTypes.Delete, new NDiskContract { Path = "none/", FileList = new System.Collections.Generic.List<string> { "a.txt" } }).Succeed);

            string disk = this.handlers.DiskPath("10001", null);
            Assert.True(Directory.Exists(disk));
            this.server.Stop();
            Assert.False(Directory.Exists(disk));
        }
    }
}
