using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using ChatServer;
using ESBasic.Security;
using ESFramework;
using ESPlus.Application.Basic;
using ESPlus.Rapid;
using Xunit;

namespace ChatServer.Tests
{
    public class ServerTests : IDisposable
    {
        private readonly Server server = new Server(ChatStore.Load(Path.Combine(AppContext.BaseDirectory, "data.json")));

        public ServerTests()
        {
            this.server.Start(0);
        }

        public void Dispose()
        {
            this.server.Stop();
        }

        private LogonResponse Logon(IRapidPassiveEngine engine, string userID, string password)
        {
            return engine.Initialize(userID, SecurityHelper.MD5String2(password), "127.0.0.1", this.server.Port, null);
        }

        [Fact]
        public void LogonSucceedsWithTheUsersOptionsAndFailsWithTheServersText()
        {
            IRapidPassiveEngine engine = RapidEngineFactory.CreatePassiveEngine();
            LogonResponse good = this.Logon(engine, "10001", "alice123");
            Assert.Equal(LogonResult.Succeed, good.LogonResult);
            Assert.Equal("{\"IsAdmin\":true,\"OrgEnabled\":true}", good.FailureCause);
            Assert.True(engine.Connected);
            engine.Close();

            LogonResponse bad = this.Logon(RapidEngineFactory.CreatePassiveEngine(), "10002", "alice123");
            Assert.Equal(LogonResult.Failure, bad.LogonResult);
            Assert.Equal("Wrong user ID or password.", bad.FailureCause);

            // A port where nothing listens gives a failure, not an exception.
            TcpListener unused = new TcpListener(IPAddress.Loopback, 0);
            unused.Start();
            int port = ((IPEndPoint)unused.LocalEndpoint).Port;
            unused.Stop();
            LogonResponse refused = RapidEngineFactory.CreatePassiveEngine().Initialize("10001", "x", "127.0.0.1", port, null);
            Assert.Equal(LogonResult.Failure, refused.LogonResult);
        }

        [Fact]
        public void ConcurrentQueriesEachGetTheirOwnReply()
        {
            // The first query is answered last, so replies come back out of order.
            this.server.Register(5, (session, body) =>
            {
                int n = BitConverter.ToInt32(body, 0);
                Thread.Sleep((8 - n) * 30);
                return Encoding.UTF8.GetBytes(session.UserID + ":" + n);
            });
            IRapidPassiveEngine engine = RapidEngineFactory.CreatePassiveEngine();
            this.Logon(engine, "10002", "bob123");

            string[] replies = Enumerable.Range(0, 8).AsParallel().WithDegreeOfParallelism(8)
                .Select(n => Encoding.UTF8.GetString(engine.CustomizeOutter.Query(5, BitConverter.GetBytes(n)))).ToArray();

            Assert.Equal(Enumerable.Range(0, 8).Select(n => "10002:" + n), replies);
            Assert.Null(engine.CustomizeOutter.Query(6, null));
            engine.Close();
        }

        [Fact]
        public void MessageIsRelayedToTheTarget()
        {
            IRapidPassiveEngine alice = RapidEngineFactory.CreatePassiveEngine();
            IRapidPassiveEngine bob = RapidEngineFactory.CreatePassiveEngine();
            this.Logon(alice, "10001", "alice123");
            this.Logon(bob, "10002", "bob123");
            BlockingCollection<string> received = new BlockingCollection<string>();
            bob.MessageReceived += (source, clientType, infoType, body, tag) => received.Add(source + "|" + infoType + "|" + Encoding.UTF8.GetString(body) + "|" + tag);

            alice.SendMessage("10002", 1001, Encoding.UTF8.GetBytes("hello"), "10001", false, null);

            string message;
            Assert.True(received.TryTake(out message, 5000));
            Assert.Equal("10001|1001|hello|10001", message);
            alice.Close();
            bob.Close();
        }

        [Fact]
        public void SecondLogonOnTheSameDevicePushesTheFirstOut()
        {
            IRapidPassiveEngine first = RapidEngineFactory.CreatePassiveEngine();
            this.Logon(first, "10003", "carol123");
            ManualResetEventSlim pushedOut = new ManualResetEventSlim();
            first.BasicOutter.BeingPushedOut += pushedOut.Set;

            IRapidPassiveEngine second = RapidEngineFactory.CreatePassiveEngine();
            Assert.Equal(LogonResult.Succeed, this.Logon(second, "10003", "carol123").LogonResult);

            Assert.True(pushedOut.Wait(5000));
            Assert.Equal(new[] { ClientType.Linux }, second.BasicOutter.GetMyOnlineDevice());
            second.Close();
        }
    }
}
