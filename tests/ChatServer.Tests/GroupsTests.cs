using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using ChatServer;
using ESBasic.Security;
using ESPlus.Rapid;
using ESPlus.Serialization;
using TalkBase;
using Xunit;

namespace ChatServer.Tests
{
    /// <summary>The answers to joining a group directly (no window of the client asks it) and to creating one under a taken ID.</summary>
    public class GroupsTests : IDisposable
    {
        private readonly Server server = new Server(ChatStore.Load(Path.Combine(AppContext.BaseDirectory, "data.json")));
        private readonly TalkHandlers handlers;
        private readonly IRapidPassiveEngine dave = RapidEngineFactory.CreatePassiveEngine();

        public GroupsTests()
        {
            this.handlers = new TalkHandlers(this.server);
            this.server.Start(0);
            this.dave.Initialize("10004", SecurityHelper.MD5String2("dave123"), "127.0.0.1", this.server.Port, null);
        }

        public void Dispose()
        {
            this.dave.Close();
            this.server.Stop();
        }

        private JoinGroupResult Join(string groupID)
        {
            return (JoinGroupResult)BitConverter.ToInt32(this.dave.CustomizeOutter.Query(this.handlers.InfoTypes.JoinGroup, Encoding.UTF8.GetBytes(groupID)), 0);
        }

        [Fact]
        public void JoiningTellsAMissingGroupAndAMemberApart_AndATakenIDIsNotCreatedAgain()
        {
            Assert.Equal(JoinGroupResult.GroupNotExist, this.Join("G404"));
            Assert.Equal(JoinGroupResult.Success, this.Join("G001"));
            Assert.Contains("10004", this.server.Store.GetGroup("G001").Members);
            Assert.Equal(JoinGroupResult.AlreadyMember, this.Join("G001"));

            CreateGroupContract contract = new CreateGroupContract(GroupType.Normal, "G001", "Mine", "", new List<string> { "10004" }, false);
            byte[] answer = this.dave.CustomizeOutter.Query(this.handlers.InfoTypes.CreateGroup, CompactPropertySerializer.Default.Serialize(contract));
            Assert.Equal(CreateGroupResult.GroupExisted, (CreateGroupResult)BitConverter.ToInt32(answer, 0));
            Assert.Equal(new[] { "Project team", "10001" }, new[] { this.server.Store.GetGroup("G001").Name, this.server.Store.GetGroup("G001").CreatorID });
        }
    }
}
