/*
 * Defines the contact shapes the chat code shares: users, groups and organisation items behind one
 * unit interface, plus base classes for users and groups. UserBase files friend IDs in lists under
 * catalog names and keeps lists of joined groups, not-disturb and top-chat units, and a map of
 * comment names by unit ID. Its methods edit these collections in place, and they add an ID only
 * after removing it, so repeated calls leave one entry. GroupBase avoids repeats in its member
 * list with a contains check, and both classes show a comment name instead of the real name when
 * one is set.
 */
using System;
using System.Collections.Generic;

namespace TalkBase
{
    /// <summary>A contact of any kind: a user, a group or an organisation item.</summary>
    public interface IUnit
    {
        /// <summary>
        /// The unit's key: UserBase returns UserID, GroupBase returns GroupID.
        /// </summary>
        string ID { get; }
        string Name { get; set; }
        string DisplayName { get; }
        string CommentName { get; set; }
        UnitType UnitType { get; }
        bool IsUser { get; }
        LastWordsRecord LastWordsRecord { get; set; }
    }

    public interface IUser : IUnit
    {
        string OrgID { get; set; }
        UserStatus UserStatus { get; set; }
        UserState UserState { get; set; }
        string Signature { get; set; }
        string Position { get; set; }
        string Phone { get; set; }
        int Version { get; set; }
        List<string> GroupList { get; }

        bool IsFriend(string userID);
        void AddFriend(string friendID, string catalog);
        void RemoveFriend(string friendID);
        void MoveFriend(string friendID, string oldCatalog, string newCatalog);
        void AddFriendCatalog(string catalog);
        void RemvoeFriendCatalog(string catalog);
        void ChangeFriendCatalogName(string oldName, string newName);
        void ChangeUnitCommentName(string unitID, string commentName);
        void JoinGroup(string groupID);
        void QuitGroup(string groupID);
        void SetNotDisturb(bool add, string unitID);
        void SetTopChat(bool add, string unitID);
        void ChangeHeadImage(int headImageIndex, byte[] headImage);
        void UpdateBusinessInfo(Dictionary<string, string> businessInfo);
    }

    public interface IGroup : IUnit
    {
        string CreatorID { get; }
        string Announce { get; set; }
        List<string> MemberList { get; }

        void AddMember(string userID);
        void RemoveMember(string userID);
    }

    /// <summary>A department of the organisation tree; OrgID is the dotted path of its ancestors' IDs.</summary>
    public interface IOrgItem : IUnit
    {
        string ParentID { get; }
        string OrgID { get; set; }
        int OrgLevel { get; }
        string OrgFullPath { get; }
    }

    /// <summary>A user and what the server keeps about them: profile, friends in catalogs, presence.</summary>
    public class UserBase : IUser
    {
        /// <summary>
        /// Every collection starts empty so the methods below can add to them without a null check,
        /// though the public setters still let callers replace them.
        /// </summary>
        public UserBase()
        {
            this.Friends = new Dictionary<string, List<string>>();
            this.NotDisturbList = new List<string>();
            this.TopChatList = new List<string>();
            this.GroupList = new List<string>();
            this.UnitCommentNames = new Dictionary<string, string>();
            this.BusinessInfo = new Dictionary<string, string>();
            this.HeadImageIndex = 0;
        }

        public string UserID { get; set; }
        public string Name { get; set; }
        public string PasswordMD5 { get; set; }
        public string Phone { get; set; }
        public string Signature { get; set; }
        public string OrgID { get; set; }
        public string Position { get; set; }
        public int HeadImageIndex { get; set; }
        public byte[] HeadImageData { get; set; }
        public UserStatus UserStatus { get; set; }
        public UserState UserState { get; set; }
        public string CommentName { get; set; }
        public string Tag { get; set; }
        public int Version { get; set; }
        public DateTime CreateTime { get; set; }

        /// <summary>Friend IDs by catalog name.</summary>
        public Dictionary<string, List<string>> Friends { get; set; }
        public List<string> GroupList { get; set; }
        public List<string> NotDisturbList { get; set; }
        public List<string> TopChatList { get; set; }
        /// <summary>The names this user gave to other users and groups, by their ID.</summary>
        public Dictionary<string, string> UnitCommentNames { get; set; }
        public Dictionary<string, string> BusinessInfo { get; set; }

        public LastWordsRecord LastWordsRecord { get; set; }

        public string ID { get { return this.UserID; } }
        public UnitType UnitType { get { return UnitType.User; } }
        public bool IsUser { get { return true; } }

        /// <summary>The comment name when one is set, else the name.</summary>
        public string DisplayName
        {
            // An empty comment name counts as none, so "" falls back to Name just like null.
            get { return string.IsNullOrEmpty(this.CommentName) ? this.Name : this.CommentName; }
        }

        public List<string> GetFriendCatalogList()
        {
            // A copy of the keys, so a caller editing the returned list leaves Friends unchanged;
            // the order is the dictionary's enumeration order.
            return new List<string>(this.Friends.Keys);
        }

        public List<string> GetAllFriendList()
        {
            // Catalogs are concatenated one after another, so an ID filed under two catalogs would
            // appear twice.
            List<string> all = new List<string>();
            foreach (List<string> ids in this.Friends.Values)
            {
                all.AddRange(ids);
            }
            return all;
        }

        /// <summary>The catalog the friend is in; null when the user is no friend.</summary>
        public string GetFriendCatalog(string friendID)
        {
            // Returns the first catalog, in dictionary order, that lists the ID; an empty catalog
            // never matches.
            foreach (KeyValuePair<string, List<string>> pair in this.Friends)
            {
                if (pair.Value.Contains(friendID))
                {
                    return pair.Key;
                }
            }
            return null;
        }

        public bool IsFriend(string userID)
        {
            // A user counts as a friend only while some catalog lists them, so removing their
            // catalog also ends the friendship here.
            return this.GetFriendCatalog(userID) != null;
        }

        public void AddFriend(string friendID, string catalog)
        {
            // Clearing the ID from every catalog first keeps each friend in one catalog: adding B
            // to "Work" while B sits in "Family" leaves B only under "Work".
            this.RemoveFriend(friendID);
            // Creates the catalog when it is missing so the indexer below cannot throw
            // KeyNotFoundException; a null catalog makes the dictionary throw
            // ArgumentNullException.
            this.AddFriendCatalog(catalog);
            this.Friends[catalog].Add(friendID);
        }

        public void RemoveFriend(string friendID)
        {
            // Catalogs emptied this way stay in place; only RemvoeFriendCatalog deletes one.
            foreach (List<string> ids in this.Friends.Values)
            {
                ids.Remove(friendID);
            }
        }

        public void MoveFriend(string friendID, string oldCatalog, string newCatalog)
        {
            if (this.Friends.ContainsKey(oldCatalog))
            {
                this.Friends[oldCatalog].Remove(friendID);
            }
            // AddFriend clears the ID from all catalogs anyway, so the friend ends up in
            // newCatalog even when oldCatalog is absent or not theirs.
            this.AddFriend(friendID, newCatalog);
        }

        public void AddFriendCatalog(string catalog)
        {
            if (!this.Friends.ContainsKey(catalog))
            {
                this.Friends.Add(catalog, new List<string>());
            }
        }

        public void RemvoeFriendCatalog(string catalog)
        {
            // Drops the catalog together with its friend list, and those IDs stop counting as
            // friends; an unknown name is ignored.
            this.Friends.Remove(catalog);
        }

        /// <summary>Renames a catalog, keeping its friends; nothing happens when the new name is taken.</summary>
        public void ChangeFriendCatalogName(string oldName, string newName)
        {
            if (this.Friends.ContainsKey(oldName) && !this.Friends.ContainsKey(newName))
            {
                // The same list object moves under the new key, so the friends and their order are
                // kept.
                this.Friends.Add(newName, this.Friends[oldName]);
                this.Friends.Remove(oldName);
            }
        }

        /// <summary>An empty name removes the comment name.</summary>
        public void ChangeUnitCommentName(string unitID, string commentName)
        {
            // Removing first lets the Add below succeed when a name already exists, since Add
            // throws on a duplicate key.
            this.UnitCommentNames.Remove(unitID);
            if (!string.IsNullOrEmpty(commentName))
            {
                this.UnitCommentNames.Add(unitID, commentName);
            }
        }

        public void JoinGroup(string groupID)
        {
            SetMember(this.GroupList, true, groupID);
        }

        public void QuitGroup(string groupID)
        {
            SetMember(this.GroupList, false, groupID);
        }

        public void ChangeHeadImage(int headImageIndex, byte[] headImage)
        {
            // Stores the caller's array itself, so later edits to that array show through
            // HeadImageData.
            this.HeadImageIndex = headImageIndex;
            this.HeadImageData = headImage;
        }

        public void UpdateBusinessInfo(Dictionary<string, string> businessInfo)
        {
            // Merges: keys in the argument overwrite or add entries, and keys absent from it keep
            // their values; a null dictionary throws when enumerated.
            foreach (KeyValuePair<string, string> pair in businessInfo)
            {
                this.BusinessInfo[pair.Key] = pair.Value;
            }
        }

        public void SetNotDisturb(bool add, string unitID)
        {
            SetMember(this.NotDisturbList, add, unitID);
        }

        public void SetTopChat(bool add, string unitID)
        {
            SetMember(this.TopChatList, add, unitID);
        }

        private static void SetMember(List<string> list, bool add, string id)
        {
            // Remove takes out only the first match and Add appends, so through this helper an ID
            // appears once and a re-added ID moves to the end: adding B to [A, B, C] gives [A, C,
            // B].
            list.Remove(id);
            if (add)
            {
                list.Add(id);
            }
        }

        public override string ToString()
        {
            return this.DisplayName;
        }
    }

    /// <summary>A chat group: its creator, members and announcement.</summary>
    public class GroupBase : IGroup
    {
        public GroupBase()
        {
            // Only the member list is created here; the other properties start at their defaults.
            this.MemberList = new List<string>();
        }

        public string GroupID { get; set; }
        public string Name { get; set; }
        public string CreatorID { get; set; }
        public string Announce { get; set; }
        public bool IsPrivate { get; set; }
        public DateTime CreateTime { get; set; }
        public List<string> MemberList { get; set; }
        public string CommentName { get; set; }
        public int Version { get; set; }
        public LastWordsRecord LastWordsRecord { get; set; }

        public string ID { get { return this.GroupID; } }
        public UnitType UnitType { get { return UnitType.Group; } }
        public bool IsUser { get { return false; } }
        public int MemberCount { get { return this.MemberList.Count; } }

        public string DisplayName
        {
            get { return string.IsNullOrEmpty(this.CommentName) ? this.Name : this.CommentName; }
        }

        public void AddMember(string userID)
        {
            // Adding an existing member does nothing, so a user added only through this method is
            // counted once by MemberCount.
            if (!this.MemberList.Contains(userID))
            {
                this.MemberList.Add(userID);
            }
        }

        public void RemoveMember(string userID)
        {
            // Removes the first occurrence only; an absent user is ignored.
            this.MemberList.Remove(userID);
        }

        public override string ToString()
        {
            return this.DisplayName;
        }
    }

    /// <summary>The options the server sends with a successful login.</summary>
    public class InitialOptions
    {
        /// <summary>
        /// Both flags are false until set.
        /// </summary>
        public bool IsAdmin { get; set; }
        public bool OrgEnabled { get; set; }
    }
}
