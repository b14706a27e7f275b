// Part of the chat server stand-in (stubs/ChatServer): the users with their passwords, friends
// in catalogs, groups and the organisation tree, loaded from a plain JSON data file.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ESBasic.Security;
using Newtonsoft.Json;

namespace ChatServer
{
    public class UserRecord
    {
        public string UserID { get; set; }
        public string Name { get; set; }
        public string Password { get; set; }

        /// <summary>The client's hash of a password set through the client (change, reset, registration by the user or the admin); it takes the place of Password.</summary>
        public string PasswordMD5 { get; set; }

        /// <summary>The account's state as the admin sets it; Inactive (disabled) and IsHidden (deleted) log on no more.</summary>
        public TalkBase.UserState State { get; set; }
        public bool IsAdmin { get; set; }
        public bool OrgEnabled { get; set; }
        public string OrgID { get; set; }
        public string Signature { get; set; }
        public string Position { get; set; }
        public string Phone { get; set; } = "";
        public int HeadImageIndex { get; set; }
        public byte[] HeadImageData { get; set; }
        public Dictionary<string, string> BusinessInfo { get; set; } = new Dictionary<string, string>();

        /// <summary>Goes up with each change of the user's data, so that a client can tell its copy is old.</summary>
        public int Version { get; set; }

        /// <summary>The users and groups whose messages the user is not disturbed by, and those the user pins to the top.</summary>
        public List<string> NotDisturbList { get; set; } = new List<string>();
        public List<string> TopChatList { get; set; } = new List<string>();

        /// <summary>Friend IDs by catalog name.</summary>
        public Dictionary<string, List<string>> Friends { get; set; } = new Dictionary<string, List<string>>();

        /// <summary>The names the user gave other users and groups, by their ID.</summary>
        public Dictionary<string, string> UnitCommentNames { get; set; } = new Dictionary<string, string>();
    }

    public class GroupRecord
    {
        public string GroupID { get; set; }
        public string Name { get; set; }
        public string CreatorID { get; set; }
        public string Announce { get; set; }
        public List<string> Members { get; set; } = new List<string>();
    }

    public class OrgRecord
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public string ParentID { get; set; }
    }

    public class ChatStore
    {
        public List<UserRecord> Users { get; set; } = new List<UserRecord>();
        public List<GroupRecord> Groups { get; set; } = new List<GroupRecord>();
        public List<OrgRecord> Organization { get; set; } = new List<OrgRecord>();

        /// <summary>The organisation tree's version; a client holding it is current.</summary>
        public int OrganizationVersion { get; set; }

        public static ChatStore Load(string path)
        {
            return JsonConvert.DeserializeObject<ChatStore>(File.ReadAllText(path));
        }

        public UserRecord GetUser(string userID)
        {
            return this.Users.FirstOrDefault(u => u.UserID == userID);
        }

        public GroupRecord GetGroup(string groupID)
        {
            return this.Groups.FirstOrDefault(g => g.GroupID == groupID);
        }

        public OrgRecord GetOrgItem(string id)
        {
            return this.Organization.FirstOrDefault(o => o.ID == id);
        }

        /// <summary>Whether the hash is the client's hash (SecurityHelper.MD5String2) of the user's stored password.</summary>
        public bool CheckPassword(UserRecord user, string passwordHash)
        {
            return user != null && (user.PasswordMD5 ?? SecurityHelper.MD5String2(user.Password)) == passwordHash;
        }

        /// <summary>The user's friends and the members of the user's groups, the user left out.</summary>
        public List<string> GetContacts(string userID)
        {
            HashSet<string> contacts = new HashSet<string>();
            UserRecord user = this.GetUser(userID);
            if (user != null)
            {
                contacts.UnionWith(user.Friends.Values.SelectMany(ids => ids));
            }
            foreach (GroupRecord group in this.Groups.Where(g => g.Members.Contains(userID)))
            {
                contacts.UnionWith(group.Members);
            }
            contacts.Remove(userID);
            return contacts.ToList();
        }
    }
}
