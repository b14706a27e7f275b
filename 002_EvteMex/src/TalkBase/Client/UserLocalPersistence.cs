using System.Collections.Generic;
using System.IO;
using ESPlus.Serialization;

namespace TalkBase.Client
{
    /// <summary>
    /// What the contact store keeps on disk between logins: the users, groups, organisation and
    /// recent list it loaded, and the unread counts as key/count pairs.
    /// </summary>
    public class UserLocalPersistence<TUser, TGroup, TOrgItem>
    {
        public UserLocalPersistence()
        {
        }

        public UserLocalPersistence(List<TUser> users, List<TGroup> groups, List<string> recentList, List<string> recentEntries, OrganizationBag<TOrgItem> organizationBag, List<string> unreadCounts)
        {
            this.UserList = users;
            this.GroupList = groups;
            this.RecentList = recentList;
            this.RecentEntries = recentEntries;
            this.OrganizationBag = organizationBag;
            this.UnreadCounts = unreadCounts;
        }

        public List<TUser> UserList { get; set; }

        public List<TGroup> GroupList { get; set; }

        public List<string> RecentList { get; set; }

        public List<string> RecentEntries { get; set; }

        public OrganizationBag<TOrgItem> OrganizationBag { get; set; }

        public List<string> UnreadCounts { get; set; }

        public void Save(string path)
        {
            File.WriteAllBytes(path, CompactPropertySerializer.Default.Serialize<UserLocalPersistence<TUser, TGroup, TOrgItem>>(this));
        }

        /// <summary>Reads what Save wrote; null when the file is missing or unreadable.</summary>
        public static UserLocalPersistence<TUser, TGroup, TOrgItem> Load(string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return null;
            }
            try
            {
                return CompactPropertySerializer.Default.Deserialize<UserLocalPersistence<TUser, TGroup, TOrgItem>>(File.ReadAllBytes(path), 0);
            }
            catch (System.Exception)
            {
                return null;
            }
        }
    }
}
