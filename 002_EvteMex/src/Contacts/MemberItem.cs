/*
 * Wraps a contact user record with an avatar image and an organization name for display, and
 * defines the sort order used for member lists. The copy constructor fills the inherited user
 * properties from an existing record by reflection. FetchOrgFullName looks up the organization
 * name once and stores it for later reads. CompareTo puts the current user first, then online
 * members, then offline ones, each group ordered by display name.
 */
using System;
using CPF.Drawing;
using EvteMex;
using ESBasic;

namespace Contacts
{
    internal class MemberItem : CydebexUser, IComparable
    {
        /// <summary>
        /// NonSerialized keeps both images out of serialization, so a deserialized item comes back
        /// with these fields null.
        /// </summary>
        [NonSerialized]
        private CPF.Drawing.Image headImage;
        [NonSerialized]
        private CPF.Drawing.Image cachedHeadImage;


        /// <summary>
        /// Null until FetchOrgFullName runs or the setter assigns it.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private string orgFullName;


        public MemberItem()
        {
            this.headImage = null;
            this.cachedHeadImage = null;
        }

        public MemberItem(CydebexUser e)
        {
            this.headImage = null;
            this.cachedHeadImage = null;
            // Copies matching property values from e onto this item; the image fields stay null
            // because they are not properties.
            ESBasic.Helpers.ReflectionHelper.CopyProperty(e, this);
        }
        public string FetchOrgFullName()
        {
            // Resolves OrgID through the organization manager and stores the result, so later
            // reads of OrgFullName need no further lookup.
            this.OrgFullName = Client2.AppServices.GetChatContext().GetTalkDirectory().GetOrganizationManager().GetOrgFullName(base.OrgID);
            return this.OrgFullName;
        }




        public CPF.Drawing.Image HeadImage
        {
            get
            {
                // Every read asks the avatar cache again and overwrites the field, so an image
                // passed to SetHeadImage lasts only until the next read.
                this.headImage = Assets.AvatarCache.GetHeadImage(this);
                return this.headImage;
            }
        }

        public void SetHeadImage(CPF.Drawing.Image e)
        {
            this.headImage = e;
        }

        public CPF.Drawing.Image GetCachedHeadImage()
        {
            return this.cachedHeadImage;
        }

        public string OrgFullName
        {
            get => this.orgFullName; set => this.orgFullName = value;
        }
        
        /// <summary>
        /// Example: the current user sorts before everyone, and an online "Bob" sorts before an
        /// offline "Alice"; names decide only between members in the same group.
        /// </summary>
        public int CompareTo(object e)
        {
            MemberItem g = e as MemberItem;
            if (this == g)
            {
                return 0;
            }
            if (this == null)
            {
                return -1;
            }
            if (g == null)
            {
                return 1;
            }
            // The current user comes first whatever the statuses are.
            if (base.ID == Client2.AppServices.GetRapidPassiveEngine().CurrentUserID)
            {
                return -1;
            }
            if (g.ID == Client2.AppServices.GetRapidPassiveEngine().CurrentUserID)
            {
                return 1;
            }
            // When both members are offline, or both are not, DisplayName alone decides.
            if ((base.UserStatus == TalkBase.UserStatus.OffLine) && (g.UserStatus == TalkBase.UserStatus.OffLine))
            {
                return base.DisplayName.CompareTo(g.DisplayName);
            }
            if ((base.UserStatus != TalkBase.UserStatus.OffLine) && (g.UserStatus != TalkBase.UserStatus.OffLine))
            {
                return base.DisplayName.CompareTo(g.DisplayName);
            }
            // Mixed statuses: the member who is not offline goes first.
            if (base.UserStatus != TalkBase.UserStatus.OffLine)
            {
                return -1;
            }
            return 1;
        }
    }
}
