using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ChatServer;
using ESBasic.Security;
using ESPlus.Rapid;
using ESPlus.Serialization;
using TalkBase;
using Xunit;

namespace ChatServer.Tests
{
    /// <summary>A recall in a group: the members online are told, and a member offline gets neither the message nor the recall.</summary>
    public class MessageActionsTests : IDisposable
    {
        private readonly Server server = new Server(ChatStore.Load(Path.Combine(AppContext.BaseDirectory, "data.json")));
        private readonly TalkHandlers handlers;
        private readonly List<IRapidPassiveEngine> engines = new List<IRapidPassiveEngine>();

        public MessageActionsTests()
        {
            this.handlers = new TalkHandlers(this.server);
            this.server.Start(0);
        }

        public void Dispose()
        {
            this.engines.ForEach(e => e.Close());
            this.server.Stop();
        }

        private IRapidPassiveEngine LogOn(string userID, string password)
        {
            IRapidPassiveEngine engine = RapidEngineFactory.CreatePassiveEngine();
            engine.Initialize(userID, SecurityHelper.MD5String2(password), "127.0.0.1", this.server.Port, null);
            this.engines.Add(engine);
            return engine;
        }

        private static void WaitUntil(Func<bool> condition)
        {
            for (DateTime deadline = DateTime.Now.AddSeconds(10); !condition(); System.Threading.Thread.Sleep(20))
            {
                Assert.True(DateTime.Now < deadline, "Timed out.");
            }
        }

        [Fact]
        public void Recall_InAGroup_ReachesTheMembersOnlineTaggedWithTheGroup_AndTakesBackWhatWaitsForAMemberOffline()
        {
            TalkBaseInfoTypes types = this.handlers.InfoTypes;
            IRapidPassiveEngine alice = this.LogOn("10001", "alice123");
            IRapidPassiveEngine bob = this.LogOn("10002", "bob123");
            ConcurrentQueue<Tuple<int, string, string>> toBob = new ConcurrentQueue<Tuple<int, string, string>>();
            bob.MessageReceived += (source, clientType, type, body, tag) => toBob.Enqueue(Tuple.Create(type, Encoding.UTF8.GetString(body), tag));

            ChatMessageRecord record = new ChatMessageRecord("10001", "G001", new ChatBoxContent2("oops"), true);
            alice.SendMessage(null, types.GroupChat, CompactPropertySerializer.Default.Serialize(record), "G001", false, null);
            alice.SendMessage(null, types.RecallMessage, Encoding.UTF8.GetBytes(record.GUID), "G001", true, null);
            WaitUntil(() => toBob.Any(m => m.Item1 == types.RecallMessage));
            Assert.Equal(Tuple.Create(types.RecallMessage, record.GUID, "G001"), toBob.Single(m => m.Item1 == types.RecallMessage));

            IRapidPassiveEngine carol = this.LogOn("10003", "carol123");
            List<GroupOfflineMessage> waiting = CompactPropertySerializer.Default.Deserialize<List<GroupOfflineMessage>>(carol.CustomizeOutter.Query(types.GetGroupOfflineMessage, null), 0);
            Assert.Empty(waiting.SelectMany(g => g.OfflineMessages));
            Assert.Empty(CompactPropertySerializer.Default.Deserialize<ChatRecordPage>(carol.CustomizeOutter.Query(types.GetGroupChatRecordPage, CompactPropertySerializer.Default.Serialize(new GetGroupChatRecordPageContract(ChatRecordTimeScope.All, "G001", 20, 0))), 0).Content);
        }
    }
}
