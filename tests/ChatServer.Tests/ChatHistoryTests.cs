using System;
using System.IO;
using System.Linq;
using ChatServer;
using ESBasic.Security;
using ESPlus.Rapid;
using ESPlus.Serialization;
using TalkBase;
using Xunit;

namespace ChatServer.Tests
{
    /// <summary>The pages of chat history that the chat panel and the history window load, from the records the server relayed.</summary>
    public class ChatHistoryTests : IDisposable
    {
        private readonly Server server = new Server(ChatStore.Load(Path.Combine(AppContext.BaseDirectory, "data.json")));
        private readonly TalkHandlers handlers;
        private readonly IRapidPassiveEngine alice = RapidEngineFactory.CreatePassiveEngine();

        public ChatHistoryTests()
        {
            this.handlers = new TalkHandlers(this.server);
            this.server.Start(0);
            this.alice.Initialize("10001", SecurityHelper.MD5String2("alice123"), "127.0.0.1", this.server.Port, null);
        }

        public void Dispose()
        {
            this.alice.Close();
            this.server.Stop();
        }

        private T Query<T>(int informationType, object contract)
        {
            return CompactPropertySerializer.Default.Deserialize<T>(this.alice.CustomizeOutter.Query(informationType, CompactPropertySerializer.Default.Serialize(contract)), 0);
        }

        [Fact]
        public void PagesCountFromTheNewest_EachOldestFirst_AndLoadsGoBackFromTheGivenRecord()
        {
            TalkBaseInfoTypes types = this.handlers.InfoTypes;
            string[] sent = new string[25];
            for (int i = 0; i < sent.Length; i++)
            {
                ChatMessageRecord record = new ChatMessageRecord("10001", "10002", new ChatBoxContent2("m" + i), false) { OccureTime = DateTime.Now.AddMinutes(i - 30) };
                sent[i] = record.GUID;
                this.alice.SendMessage(null, types.Chat, CompactPropertySerializer.Default.Serialize(record), "10002", false, null);
            }
            ChatRecordPage last = null;
            for (DateTime deadline = DateTime.Now.AddSeconds(10); (last = this.Query<ChatRecordPage>(types.GetChatRecordPage, new GetChatRecordPageContract(ChatRecordTimeScope.All, "10002", "10001", 20, 0))).TotalCount < 25; )
            {
                Assert.True(DateTime.Now < deadline, "Timed out.");
                System.Threading.Thread.Sleep(20);
            }

            Assert.Equal(sent.Skip(5), last.Content.Select(r => r.GUID));
            Assert.Equal(sent.Take(5), this.Query<ChatRecordPage>(types.GetChatRecordPage, new GetChatRecordPageContract(ChatRecordTimeScope.All, "10001", "10002", 20, 1)).Content.Select(r => r.GUID));
            Assert.Empty(this.Query<ChatRecordPage>(types.GetChatRecordPage, new GetChatRecordPageContract(ChatRecordTimeScope.All, "10001", "10002", 20, 2)).Content);
            Assert.Empty(this.Query<ChatRecordPage>(types.GetChatRecordPage, new GetChatRecordPageContract(ChatRecordTimeScope.All, "10001", "10003", 20, 0)).Content);
            Assert.Equal(sent.Skip(20).Take(3), this.Query<System.Collections.Generic.List<ChatMessageRecord>>(types.GetChatRecordList4Load, new GetChatRecordPage4LoadContract("10001", "10002", sent[23], 3)).Select(r => r.GUID));
        }
    }
}
