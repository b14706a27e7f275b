using System;
using System.Collections.Generic;
using TalkBase;

namespace EvteMex
{
    /// <summary>
    /// What the client core asks of this program: the message key (none, so messages go
    /// unencrypted) and the group object a successful creation adds to the contact cache.
    /// </summary>
    internal class TalkBaseHelper : ITalkBaseHelper<CydebexGroup>
    {
        public string Key4MessageEncrypt
        {
            get { return null; }
        }

        public CydebexGroup DoCreateGroup(string creatorID, string groupID, string groupName, string announce, List<string> memberIDs, bool isForAdmin)
        {
            CydebexGroup group = new CydebexGroup();
            group.GroupID = groupID;
            group.Name = groupName;
            group.CreatorID = creatorID;
            group.Announce = announce;
            group.CreateTime = DateTime.Now;
            group.AddMember(creatorID);
            foreach (string memberID in memberIDs ?? new List<string>())
            {
                group.AddMember(memberID);
            }
            return group;
        }
    }
}
