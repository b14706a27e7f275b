using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using ESBasic.Security;
using ESFramework;
using ESPlus.Application.Basic;
using ESPlus.Application.CustomizeInfo;
using ESPlus.Rapid;
using ESPlus.Serialization;
using Xunit;

namespace EvteMex.Tests
{
    /// <summary>
    /// The other side of a job: a second user logged on to the server stand-in through a bare
    /// Rapid engine, keeping what the server pushes and relays to it.
    /// </summary>
    internal class Peer : ICustomizeHandler, IDisposable
    {
        public readonly IRapidPassiveEngine Engine = RapidEngineFactory.CreatePassiveEngine();
        public readonly ConcurrentQueue<Tuple<string, int, byte[]>> Received = new ConcurrentQueue<Tuple<string, int, byte[]>>();

        public Peer(int port, string userID, string password)
        {
            this.Engine.MessageReceived += (source, clientType, type, body, tag) => this.Received.Enqueue(Tuple.Create(source, type, body));
            Assert.Equal(LogonResult.Succeed, this.Engine.Initialize(userID, SecurityHelper.MD5String2(password), "127.0.0.1", port, this).LogonResult);
        }

        public void HandleInformation(string sourceUserID, ClientType clientType, int informationType, byte[] info)
        {
            this.Received.Enqueue(Tuple.Create(sourceUserID, informationType, info));
        }

        /// <summary>Waits for the first information or message of this type that the test accepts, and hands it back deserialized.</summary>
        public T WaitFor<T>(int informationType, Func<T, bool> accept = null)
        {
            T found = default(T);
            WaitUntil(() => this.Received.Where(r => r.Item2 == informationType).Select(r => CompactPropertySerializer.Default.Deserialize<T>(r.Item3, 0))
                .Any(t => { found = t; return accept == null || accept(t); }));
            return found;
        }

        public static void WaitUntil(Func<bool> condition)
        {
            DateTime deadline = DateTime.UtcNow + ProgramHost.Timeout;
            while (!condition())
            {
                Assert.True(DateTime.UtcNow < deadline, "Timed out.");
                Thread.Sleep(20);
            }
        }

        /// <summary>Sends a text as the chat core does (TalkService.SendChatMessage / SendGroupChatMessage) and hands back the record.</summary>
        public TalkBase.ChatMessageRecord SendChat(TalkBase.TalkBaseInfoTypes types, string audienceID, string text, bool isGroupChat)
        {
            TalkBase.ChatMessageRecord record = new TalkBase.ChatMessageRecord(this.Engine.CurrentUserID, audienceID, new TalkBase.ChatBoxContent2(text), isGroupChat);
            this.Engine.SendMessage(null, isGroupChat ? types.GroupChat : types.Chat, CompactPropertySerializer.Default.Serialize(record), audienceID, false, null);
            return record;
        }

        /// <summary>Waits until the server has taken what this peer sent before (it reads a connection's frames in order).</summary>
        public void Flush(TalkBase.TalkBaseInfoTypes types)
        {
            this.Engine.CustomizeOutter.Query(types.GetAllGroupIDs, null);
        }

        public void Dispose()
        {
            this.Engine.Close();
        }
    }
}
