using System;
using System.Collections.Generic;
using TalkBase;
using TalkBase.Client;
using ESBasic;
using ESBasic.Loggers;
using Configuration;

namespace TalkClient.Contacts
{
	/// <summary>
	/// The loading half of the contact store: what was saved at the last login is read back at
	/// once, then the server's users, groups and organisation replace it on a worker thread.
	/// </summary>
	internal abstract partial class ContactStoreBase<TUser, TGroup, TOrgItem>
	{
		private string currentUserID;

		protected void Initialize(string userID, string path, ITalkBaseHelper<TGroup> helper, IAgileLogger agileLogger)
		{
			this.currentUserID = userID;
			this.persistencePath = path;
			this.logger = agileLogger ?? new EmptyAgileLogger();
			this.unitTypeRecognizer = new CacheUnitTypeRecognizer(this);
			this.localPersistence = UserLocalPersistence<TUser, TGroup, TOrgItem>.Load(path);
			if (this.localPersistence != null)
			{
				this.LoadLocalState();
			}
			// The current user is there from the start: from the last login's file, else from the server.
			this.Self = this.GetOrLoadUser(userID);
		}

		private void LoadLocalState()
		{
			foreach (TUser user in this.localPersistence.UserList ?? new List<TUser>())
			{
				this.userManager.Add(user.ID, user);
			}
			foreach (TGroup group in this.localPersistence.GroupList ?? new List<TGroup>())
			{
				this.groupManager.Add(group.ID, group);
			}
			if (this.localPersistence.OrganizationBag != null)
			{
				this.organizationManager = new OrganizationManager<TOrgItem>(this.localPersistence.OrganizationBag.ItemList, this.localPersistence.OrganizationBag.Version);
			}
			this.recentEntries = this.localPersistence.RecentEntries ?? new List<string>();
		}

		/// <summary>Loads everything from the server, replacing the cache.</summary>
		private void LoadContactsFully(object state)
		{
			try
			{
				List<TUser> users = this.LoadAllUsers() ?? new List<TUser>();
				this.OnLoadProgress(3, 1);
				List<TGroup> groups = this.LoadAllGroups() ?? new List<TGroup>();
				this.OnLoadProgress(3, 2);
				this.userManager.Clear();
				foreach (TUser user in users)
				{
					this.userManager.Add(user.ID, user);
				}
				this.groupManager.Clear();
				foreach (TGroup group in groups)
				{
					this.groupManager.Add(group.ID, group);
				}
				this.LoadSelfAndOrganization(-1);
				this.OnLoadProgress(3, 3);
				this.OnLoaded();
			}
			catch (Exception ex)
			{
				this.logger.Log(ex, "ContactStoreBase.LoadContactsFully", ErrorLevel.Standard);
			}
		}

		/// <summary>
		/// Keeps the cached users the server still lists, loads the ones it lacks, takes the online
		/// statuses from the server, and reloads the groups and a changed organisation.
		/// </summary>
		private void LoadContactsIncrementally(object state)
		{
			try
			{
				List<string> ids = this.LoadAllContactIDs() ?? new List<string>();
				foreach (string cachedID in this.userManager.GetKeyList())
				{
					if (cachedID != this.currentUserID && !ids.Contains(cachedID))
					{
						this.userManager.Remove(cachedID);
					}
				}
				List<string> missing = ids.FindAll(id => !this.userManager.Contains(id));
				if (missing.Count > 0)
				{
					foreach (TUser user in this.LoadUsersById(missing) ?? new List<TUser>())
					{
						this.userManager.Add(user.ID, user);
					}
				}
				this.OnLoadProgress(3, 1);
				ContactRTDatas rtDatas = this.LoadContactRtData();
				if (rtDatas != null && rtDatas.UserStatusDictionary != null)
				{
					foreach (TUser user in this.userManager.GetAll())
					{
						UserStatus status;
						user.UserStatus = rtDatas.UserStatusDictionary.TryGetValue(user.ID, out status) ? status : UserStatus.OffLine;
					}
				}
				this.groupManager.Clear();
				foreach (TGroup group in this.LoadAllGroups() ?? new List<TGroup>())
				{
					this.groupManager.Add(group.ID, group);
				}
				this.OnLoadProgress(3, 2);
				this.LoadSelfAndOrganization(this.organizationManager == null ? -1 : this.organizationManager.Version);
				this.OnLoadProgress(3, 3);
				this.OnLoaded();
			}
			catch (Exception ex)
			{
				this.logger.Log(ex, "ContactStoreBase.LoadContactsIncrementally", ErrorLevel.Standard);
			}
		}

		private void LoadSelfAndOrganization(int organizationVersion)
		{
			TUser self = this.LoadUser(this.currentUserID);
			if (self != null)
			{
				this.userManager.Add(self.ID, self);
				this.Self = self;
			}
			if (AppConfiguration.Options.OrgEnabled)
			{
				// A null reply means the cached organisation is still current.
				OrganizationManager<TOrgItem> organization = this.LoadOrganization(organizationVersion);
				if (organization != null)
				{
					this.organizationManager = organization;
				}
			}
			if (this.organizationManager == null)
			{
				this.organizationManager = new OrganizationManager<TOrgItem>(new List<TOrgItem>(), 0);
			}
		}

		private void OnLoadProgress(int total, int done)
		{
			if (this.serverVersionChanged != null)
			{
				this.serverVersionChanged(total, done);
			}
		}

		private void OnLoaded()
		{
			if (this.dataRefreshed != null)
			{
				this.dataRefreshed();
			}
		}

		/// <summary>A user for any ID: its callers read the user of a search result or a new friend, whom the store may not hold yet.</summary>
		public TUser GetUser(string userID)
		{
			return this.GetOrLoadUser(userID);
		}

		public TUser GetOrLoadUser(string userID)
		{
			TUser user = this.userManager.Get(userID);
			if (user == null)
			{
				user = this.LoadUser(userID);
				if (user != null)
				{
					this.userManager.Add(userID, user);
				}
			}
			return user;
		}

		public TGroup GetOrLoadGroup(string groupID, bool reload)
		{
			TGroup group = this.groupManager.Get(groupID);
			if (group == null || reload)
			{
				group = this.LoadGroup(groupID);
				if (group != null)
				{
					this.groupManager.Add(groupID, group);
				}
			}
			return group;
		}

		/// <summary>Takes a newer copy of a user from the server in place of the cached one.</summary>
		public void UpdateUser(TUser user)
		{
			this.userManager.Add(user.ID, user);
			if (user.ID == this.currentUserID)
			{
				this.Self = user;
				if (this.selfInfoChanged != null)
				{
					this.selfInfoChanged();
				}
			}
			else if (this.userInfoChanged != null)
			{
				this.userInfoChanged(user);
			}
		}

		/// <summary>The cached group's name or announcement changed.</summary>
		public void OnGroupInfoChanged(string groupID, string operatorID)
		{
			TGroup group = this.groupManager.Get(groupID);
			if (group != null && this.groupChanged != null)
			{
				this.groupChanged(group, GroupChangedType.ChangeName, operatorID, null);
			}
		}

		// The friend catalogs of the current user: each change is made on Self first, then told.
		public void AddFriendCatalogMovedHandler(CbGeneric<string, string, string> handler)
		{
			this.friendMoved += handler;
		}

		public void AddCatalogAddedHandler(CbGeneric<string> handler)
		{
			this.catalogAdded += handler;
		}

		public void AddCatalogRemovedHandler(CbGeneric<string> handler)
		{
			this.catalogRemoved += handler;
		}

		public void AddCatalogRenamedHandler(CbGeneric<string, string> handler)
		{
			this.catalogRenamed += handler;
		}

		public void AddFriendAcceptedHandler(CbGeneric<TUser> handler)
		{
			this.friendAccepted += handler;
		}

		/// <summary>A friend request of or to the current user was agreed and the user is now a friend.</summary>
		public void OnFriendAccepted(TUser user)
		{
			if (this.friendAccepted != null)
			{
				this.friendAccepted(user);
			}
		}

		public void OnFriendMoved(string friendID, string oldCatalog, string newCatalog)
		{
			if (this.friendMoved != null)
			{
				this.friendMoved(friendID, oldCatalog, newCatalog);
			}
		}

		public void OnFriendCatalogAdded(string catalog)
		{
			if (this.catalogAdded != null)
			{
				this.catalogAdded(catalog);
			}
		}

		public void OnFriendCatalogRemoved(string catalog)
		{
			if (this.catalogRemoved != null)
			{
				this.catalogRemoved(catalog);
			}
		}

		public void OnFriendCatalogNameChanged(string oldName, string newName)
		{
			if (this.catalogRenamed != null)
			{
				this.catalogRenamed(oldName, newName);
			}
		}

		private event CbGeneric<string, string, string> friendMoved;

		private event CbGeneric<string> catalogAdded;

		private event CbGeneric<string> catalogRemoved;

		private event CbGeneric<string, string> catalogRenamed;

		private event CbGeneric<TUser> friendAccepted;

		/// <summary>Tells users, groups and organisation units apart by the cache that holds them.</summary>
		private class CacheUnitTypeRecognizer : IUnitTypeRecognizer
		{
			private ContactStoreBase<TUser, TGroup, TOrgItem> store;

			public CacheUnitTypeRecognizer(ContactStoreBase<TUser, TGroup, TOrgItem> owner)
			{
				this.store = owner;
			}

			public UnitType Recognize(string unitID)
			{
				if (this.store.groupManager.Contains(unitID))
				{
					return UnitType.Group;
				}
				if (!this.store.userManager.Contains(unitID) && this.store.organizationManager != null && this.store.organizationManager.Get(unitID) != null)
				{
					return UnitType.Organization;
				}
				return UnitType.User;
			}
		}
	}
}
