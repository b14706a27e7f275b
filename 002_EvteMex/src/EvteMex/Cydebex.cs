using System;
using System.Collections.Generic;
using TalkBase;

namespace EvteMex
{
    /// <summary>A user of this program.</summary>
    public class CydebexUser : UserBase
    {
        public CydebexUser()
        {
        }

        /// <summary>A new user; only the hash of the password is kept.</summary>
        public CydebexUser(string userID, string password, string name, string phone, string signature, string orgID, int headImageIndex, string position)
        {
            this.UserID = userID;
            this.PasswordMD5 = ESBasic.Security.SecurityHelper.MD5String2(password);
            this.Name = name;
            this.Phone = phone;
            this.Signature = signature;
            this.OrgID = orgID;
            this.HeadImageIndex = headImageIndex;
            this.Position = position;
            this.CreateTime = DateTime.Now;
        }
    }

    /// <summary>A chat group of this program.</summary>
    public class CydebexGroup : GroupBase
    {
        /// <summary>Whether the group is private (only its creator may add members).</summary>
        public bool IsPrivate2 { get { return this.IsPrivate; } }
    }

    /// <summary>A department of the organisation tree.</summary>
    public class CydebexOrganization : IOrgItem
    {
        public CydebexOrganization()
        {
        }

        /// <param name="orgID">The dotted path of IDs down to this item.</param>
        public CydebexOrganization(string orgID, string name)
        {
            this.OrgID = orgID;
            this.Name = name;
        }

        /// <summary>The dotted path of IDs down to this item, such as "1.3.7".</summary>
        public string OrgID { get; set; }
        public string Name { get; set; }

        public string ID
        {
            get
            {
                int i = (this.OrgID ?? "").LastIndexOf('.');
                return i < 0 ? this.OrgID : this.OrgID.Substring(i + 1);
            }
        }

        /// <summary>The parent's ID; null at the root.</summary>
        public string ParentID
        {
            get
            {
                string[] parts = (this.OrgID ?? "").Split('.');
                return parts.Length < 2 ? null : parts[parts.Length - 2];
            }
        }

        /// <summary>The depth in the tree, 0 at the root.</summary>
        public int OrgLevel { get { return (this.OrgID ?? "").Split('.').Length - 1; } }

        public string OrgFullPath { get { return this.OrgID; } }
        public string DisplayName { get { return this.Name; } }
        public string CommentName { get; set; }
        public LastWordsRecord LastWordsRecord { get; set; }
        public UnitType UnitType { get { return UnitType.Organization; } }
        public bool IsUser { get { return false; } }

        public override string ToString()
        {
            return this.Name;
        }
    }
}
