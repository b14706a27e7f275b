/*
 * Models one node of an organization and contact tree: an organization unit built from a
 * CydebexOrganization, a member built from a MemberItem, or an empty node. Every constructor first
 * sets the same defaults and then overwrites what its source supplies, so the unit type and head
 * image tell the kinds apart. OrgModelList can hold nested ContactModel instances. Name,
 * DisplayName, HeadImg and OrgModelList notify listeners through PropertyChanged, while path,
 * parent id, level and type use plain methods that raise no notification.
 */
using System;
using CPF;
using System.Runtime.CompilerServices;
using EvteMex;
using System.ComponentModel;
using System.Threading;
using System.Diagnostics;
using Contacts;
using TalkBase;

namespace App.OrganizationModels
{
    class ContactModel : INotifyPropertyChanged
    {

	    /// <summary>
	    /// Backing delegate list for PropertyChanged; the add and remove accessors below replace it
	    /// atomically instead of locking.
	    /// </summary>
	    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        PropertyChangedEventHandler propertyChanged;
        public event PropertyChangedEventHandler PropertyChanged
        {
            // Combines the new handler with the list last seen, then stores it only if the field
            // still holds that list; if another thread changed it first, CompareExchange returns
            // the newer list, which differs from assumed, so the loop retries on it and no
            // subscription is lost.
            [MethodImpl(MethodImplOptions.NoInlining)] add {
                PropertyChangedEventHandler handler = propertyChanged;
                PropertyChangedEventHandler assumed;
                do
                {
                    assumed = handler;
                    PropertyChangedEventHandler value2 = (PropertyChangedEventHandler)Delegate.Combine(assumed, value);
                    handler = Interlocked.CompareExchange(ref propertyChanged, value2, assumed);
                }
                while (handler != assumed);
            }
            // Same retry loop as add; Delegate.Remove returns the list unchanged when the handler
            // is not in it.
            [MethodImpl(MethodImplOptions.NoInlining)] remove {
                PropertyChangedEventHandler handler = propertyChanged;
                PropertyChangedEventHandler assumed;
                do
                {
                    assumed = handler;
                    PropertyChangedEventHandler value2 = (PropertyChangedEventHandler)Delegate.Remove(assumed, value);
                    handler = Interlocked.CompareExchange(ref propertyChanged, value2, assumed);
                }
                while (handler != assumed);
            }
        }

        private string id;
        private string name;
        private string displayName;
        private string orgFullPath;
        private string parentId;
        /// <summary>
        /// Stays -1 unless the organization constructor supplies a level, so member and empty nodes
        /// keep -1.
        /// </summary>
        private int orgLevel;
        private TalkBase.UnitType unitType;
        private object headImage;
        private CPF.Collection<ContactModel> orgModelList;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ContactModel()
        {
            // Defaults shared by all three constructors; creating the child collection here means
            // OrgModelList is not null unless a caller assigns null.
            this.orgFullPath = string.Empty;
            this.parentId = string.Empty;
            this.orgLevel = -1;
            this.unitType = TalkBase.UnitType.User;
            this.headImage = null;
            this.orgModelList = new CPF.Collection<ContactModel>();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ContactModel(CydebexOrganization e)
        {
            this.orgFullPath = string.Empty;
            this.parentId = string.Empty;
            this.orgLevel = -1;
            this.unitType = TalkBase.UnitType.User;
            this.headImage = null;
            this.orgModelList = new CPF.Collection<ContactModel>();
            // Copies identity, names, path, parent and level from the organization record, then
            // marks the node as an Organization.
            this.id = e.ID;
            this.name = e.Name;
            this.displayName = e.DisplayName;
            this.orgFullPath = e.OrgFullPath;
            this.parentId = e.ParentID;
            this.orgLevel = e.OrgLevel;
            this.unitType = TalkBase.UnitType.Organization;
            // Organizations get this fixed string literal as their head image rather than a value
            // from the record.
            this.headImage = "\uEB9A";
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ContactModel(MemberItem e)
        {
            this.orgFullPath = string.Empty;
            this.parentId = string.Empty;
            this.orgLevel = -1;
            this.unitType = TalkBase.UnitType.User;
            this.headImage = null;
            this.orgModelList = new CPF.Collection<ContactModel>();
            this.id = e.ID;
            this.name = e.Name;
            // A member's parent is its OrgID; its orgFullPath and orgLevel keep the defaults.
            this.parentId = e.OrgID;
            this.displayName = e.DisplayName;
            // The position is appended in parentheses, e.g. DisplayName "X" with Position "Y"
            // gives "X(Y)"; a null or empty position leaves the plain display name.
            if (!string.IsNullOrEmpty(e.Position))
            {
                this.displayName = e.DisplayName + "(" + e.Position + ")";
            }
            this.unitType = TalkBase.UnitType.User;
            this.headImage = e.HeadImage;
        }

        /// <summary>
        /// Read-only; only the two record-based constructors set it, so a node from the
        /// parameterless constructor has a null ID.
        /// </summary>
        public string ID
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return this.id; }
        }

        public string Name
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get {
                return this.name;
            }
            // Raises Name every time it is set, even when the value is unchanged.
            [MethodImpl(MethodImplOptions.NoInlining)] set {
                this.name = value;
                if (this.propertyChanged != null)
                {
                    this.propertyChanged(this, new PropertyChangedEventArgs("Name"));
                }
            }
        }

        public string DisplayName
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get {
                return this.displayName;
            }
            [MethodImpl(MethodImplOptions.NoInlining)] set {
                this.displayName = value;
                if (this.propertyChanged != null)
                {
                    this.propertyChanged(this, new PropertyChangedEventArgs("DisplayName"));
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetOrgFullPath()
        {
            return this.orgFullPath;
        }

        /// <summary>
        /// Raises no PropertyChanged, so bound views are not told about the new path.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetOrgFullPath(string e)
        {
            this.orgFullPath = e;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetParentId()
        {
            return this.parentId;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetParentId(string e)
        {
            this.parentId = e;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetOrgLevel()
        {
            return this.orgLevel;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public TalkBase.UnitType GetUnitType()
        {
            return this.unitType;
        }

        /// <summary>
        /// True whenever the type is User, which is both the parameterless default and the type of
        /// every member-built node, so the two cannot be told apart here.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsUnitTypeUnset()
        {
            return this.unitType == TalkBase.UnitType.User;
        }

        public object HeadImg
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get {
                return this.headImage;
            }
            [MethodImpl(MethodImplOptions.NoInlining)] set {
                this.headImage = value;
                if (this.propertyChanged != null)
                {
                    this.propertyChanged(this, new PropertyChangedEventArgs("HeadImg"));
                }
            }
        }

        public CPF.Collection<ContactModel> OrgModelList
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get {
                return this.orgModelList;
            }
            // Notifies only when the whole collection is replaced; additions to or removals from
            // the current collection are not reported by this property.
            [MethodImpl(MethodImplOptions.NoInlining)] set {
                this.orgModelList = value;
                if (this.propertyChanged != null)
                {
                    this.propertyChanged(this, new PropertyChangedEventArgs("OrgModelList"));
                }
            }
        }
    }
}
