using System.Collections.Generic;
using TalkBase;

namespace EvteMex
{
    /// <summary>Helpers the organisation trees share.</summary>
    internal static class FunctionHelper
    {
        /// <summary>
        /// The item a tree of the organisation starts at: the top department above the user's own
        /// one, or the highest item of the list when the user's department is not in it.
        /// </summary>
        public static IOrgItem GetStartOrgInView(IUser user, List<IOrgItem> orgItems)
        {
            IOrgItem item = user == null ? null : orgItems.Find(o => o.ID == user.OrgID);
            while (item != null && item.ParentID != null)
            {
                IOrgItem parent = orgItems.Find(o => o.ID == item.ParentID);
                if (parent == null)
                {
                    break;
                }
                item = parent;
            }
            if (item != null)
            {
                return item;
            }
            foreach (IOrgItem org in orgItems)
            {
                if (item == null || org.OrgLevel < item.OrgLevel)
                {
                    item = org;
                }
            }
            return item;
        }
    }
}
