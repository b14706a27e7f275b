/*
 * Keeps the client's in-memory cache of users, groups and organization items, with one private
 * event per kind of change raised when it is updated. Callers subscribe through paired Add/Remove
 * methods, then call the update methods (status, info, membership, removal), which change the
 * cached object and raise the matching event. Most update methods compare the target ID against
 * Self, so Self must be set before they run. Snapshots of users, groups, recent lists,
 * organization items and name counts go to disk through SaveLocalState. StartSync starts a
 * background load of contacts.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using TalkBase;
using TalkBase.Client;
using ESBasic;
using ESBasic.ObjectManagement.Managers;
using ESBasic.Loggers;
using Configuration;
using Invocation;
using Login;

namespace TalkClient.Contacts
{
	internal abstract partial class ContactStoreBase<TUser, TGroup, TOrgItem> where TUser : IUser where TGroup : IGroup where TOrgItem : IOrgItem
	{
		/// <summary>
		/// Starts with empty user and group caches and no organization manager, so
		/// SetOrganizationManager must run before FindUnit, FindUnitAndLoad or SaveLocalState reach
		/// organization items.
		/// </summary>
		protected ContactStoreBase()
		{
			this.persistencePath = "";
			this.limit = 20;
			this.userManager = new ObjectManager<string, TUser>();
			this.groupManager = new ObjectManager<string, TGroup>();
			this.organizationManager = null;
			this.recentEntries = new List<string>();
		}

		/// <summary>
		/// Subclasses implement these loaders against their data source: groups and users singly,
		/// by ID list or all at once, contact IDs, runtime contact data, and an organization
		/// snapshot for a given version.
		/// </summary>
		protected abstract TGroup LoadGroup(string groupID);

		protected abstract TUser LoadUser(string userID);

		protected abstract List<TGroup> LoadAllGroups();

		protected abstract List<TGroup> LoadGroupsById(List<string> groupIDs);

		protected abstract ContactRTDatas LoadContactRtData();

		protected abstract List<TUser> LoadUsersById(List<string> userIDs);

		protected abstract List<TUser> LoadAllUsers();

		protected abstract List<string> LoadAllContactIDs();

		protected abstract OrganizationManager<TOrgItem> LoadOrganization(int version);

		/// <summary>
		/// Each Add/Remove pair below subscribes or unsubscribes one handler on one of the private
		/// events declared at the end of the class, so outside code can listen but only this class
		/// raises them.
		/// </summary>
		public void AddBusinessInfoChangedHandler(CbGeneric<Dictionary<string, string>> handler)
		{
			this.businessInfoChanged += handler;
		}

		public void RemoveBusinessInfoChangedHandler(CbGeneric<Dictionary<string, string>> handler)
		{
			this.businessInfoChanged -= handler;
		}

		public void AddSelfInfoChangedHandler(CbGeneric handler)
		{
			this.selfInfoChanged += handler;
		}

		public void RemoveSelfInfoChangedHandler(CbGeneric handler)
		{
			this.selfInfoChanged -= handler;
		}

		public void AddSelfStatusChangedHandler(CbGeneric handler)
		{
			this.selfStatusChanged += handler;
		}

		public void RemoveSelfStatusChangedHandler(CbGeneric handler)
		{
			this.selfStatusChanged -= handler;
		}

		public void AddSelfRemovedHandler(CbGeneric<string> handler)
		{
			this.selfRemoved += handler;
		}

		public void RemoveSelfRemovedHandler(CbGeneric<string> handler)
		{
			this.selfRemoved -= handler;
		}

		public void AddSelfRefreshedHandler(CbGeneric handler)
		{
			this.selfRefreshed += handler;
		}

		public void RemoveSelfRefreshedHandler(CbGeneric handler)
		{
			this.selfRefreshed -= handler;
		}

		public void AddDataRefreshedHandler(CbGeneric handler)
		{
			this.dataRefreshed += handler;
		}

		public void RemoveDataRefreshedHandler(CbGeneric handler)
		{
			this.dataRefreshed -= handler;
		}

		public void AddUserAddedHandler(CbGeneric<TUser> handler)
		{
			this.userAdded += handler;
		}

		public void RemoveUserAddedHandler(CbGeneric<TUser> handler)
		{
			this.userAdded -= handler;
		}

		public void AddUserRegisteredHandler(CbGeneric<TUser> handler)
		{
			this.userRegistered += handler;
		}

		public void RemoveUserRegisteredHandler(CbGeneric<TUser> handler)
		{
			this.userRegistered -= handler;
		}

		public void AddContactAddedHandler(CbGeneric<TUser> handler)
		{
			this.contactAdded += handler;
		}

		public void RemoveContactAddedHandler(CbGeneric<TUser> handler)
		{
			this.contactAdded -= handler;
		}

		public void AddContactRemovedHandler(CbGeneric<TUser> handler)
		{
			this.contactRemoved += handler;
		}

		public void RemoveContactRemovedHandler(CbGeneric<TUser> handler)
		{
			this.contactRemoved -= handler;
		}

		public void AddGroupMemberChangedHandler(CbGeneric<TGroup, GroupChangedType, string, string> handler)
		{
			this.groupChanged += handler;
		}

		public void RemoveGroupMemberChangedHandler(CbGeneric<TGroup, GroupChangedType, string, string> handler)
		{
			this.groupChanged -= handler;
		}

		public void AddSystemMessageReceivedHandler(CbGeneric<string, string, string> handler)
		{
			this.systemMessageReceived += handler;
		}

		public void RemoveSystemMessageReceivedHandler(CbGeneric<string, string, string> handler)
		{
			this.systemMessageReceived -= handler;
		}

		public void AddServerVersionChangedHandler(CbGeneric<int, int> handler)
		{
			this.serverVersionChanged += handler;
		}

		public void RemoveServerVersionChangedHandler(CbGeneric<int, int> handler)
		{
			this.serverVersionChanged -= handler;
		}

		/// <summary>
		/// Raising does nothing when no handler is attached; the three strings are passed through
		/// unchanged.
		/// </summary>
		internal void OnSystemMessageReceived(string first, string second, string third)
		{

			if (this.systemMessageReceived != null)
			{
				this.systemMessageReceived(first, second, third);
			}
		}

		public void AddChatMessageReceivedHandler(CbGeneric<string> handler)
		{
			this.chatMessageReceived += handler;
		}

		public void RemoveChatMessageReceivedHandler(CbGeneric<string> handler)
		{
			this.chatMessageReceived -= handler;
		}

		/// <summary>
		/// Forwards the message to chat handlers if any are attached.
		/// </summary>
		internal void OnChatMessageReceived(string message)
		{

			if (this.chatMessageReceived != null)
			{
				this.chatMessageReceived(message);
			}
		}

		public void AddAlertReceivedHandler(CbGeneric<string> handler)
		{
			this.alertReceived += handler;
		}

		public void RemoveAlertReceivedHandler(CbGeneric<string> handler)
		{
			this.alertReceived -= handler;
		}

		/// <summary>
		/// Forwards the alert to alert handlers if any are attached.
		/// </summary>
		internal void OnAlertReceived(string alert)
		{

			if (this.alertReceived != null)
			{
				this.alertReceived(alert);
			}
		}

		public void AddNameChangedHandler(CbGeneric<string, string> handler)
		{
			this.nameChanged += handler;
		}

		public void RemoveNameChangedHandler(CbGeneric<string, string> handler)
		{
			this.nameChanged -= handler;
		}

		/// <summary>
		/// Passes the ID and new name to subscribers; the cached user's Name is not changed here.
		/// </summary>
		internal void OnNameChanged(string id, string name)
		{
		
			if (this.nameChanged != null)
			{
				this.nameChanged(id, name);
			}
		}

		public void AddUserBusinessInfoChangedHandler(CbGeneric<TUser, Dictionary<string, string>> handler)
		{
			this.userBusinessInfoChanged += handler;
		}

		public void RemoveUserBusinessInfoChangedHandler(CbGeneric<TUser, Dictionary<string, string>> handler)
		{
			this.userBusinessInfoChanged -= handler;
		}

		public void AddUserInfoChangedHandler(CbGeneric<TUser> handler)
		{
			this.userInfoChanged += handler;
		}

		public void RemoveUserInfoChangedHandler(CbGeneric<TUser> handler)
		{
			this.userInfoChanged -= handler;
		}

		public void AddUserStatusChangedHandler(CbGeneric<TUser> handler)
		{
			this.userStatusChanged += handler;
		}

		public void RemoveUserStatusChangedHandler(CbGeneric<TUser> handler)
		{
			this.userStatusChanged -= handler;
		}

		public void AddUserDeletedHandler(CbGeneric<string> handler)
		{
			this.userDeleted += handler;
		}

		public void RemoveUserDeletedHandler(CbGeneric<string> handler)
		{
			this.userDeleted -= handler;
		}

		public void AddUnitCommentChangedHandler(CbGeneric<IUnit> handler)
		{
			this.unitCommentChanged += handler;
		}

		public void RemoveUnitCommentChangedHandler(CbGeneric<IUnit> handler)
		{
			this.unitCommentChanged -= handler;
		}

		/// <summary>
		/// Returns the live cache, so changes made through it bypass all events raised by this
		/// class.
		/// </summary>
		public ObjectManager<string, TUser> GetUserCache()
		{
			return this.userManager;
		}

		public TUser GetSelf()
		{
			return this.Self;
		}

		public OrganizationManager<TOrgItem> GetOrganizationManager()
		{
			return this.organizationManager;
		}

		public void SetOrganizationManager(OrganizationManager<TOrgItem> manager)
		{
			this.organizationManager = manager;
		}

		/// <summary>
		/// When recentEntries is null the caller gets a fresh empty list that is not stored back.
		/// </summary>
		public List<string> GetRecentEntries()
		{
			return this.recentEntries ?? new List<string>();
		}

		/// <summary>
		/// Saves with the persisted recent list (null triggers that fallback) and the main window's
		/// name index as the count table.
		/// </summary>
		private void SaveLocalStateWithCounts()
		{
			this.SaveLocalState(null, LoginWindow.mainWin.GetNameIndex());
		}

		/// <summary>
		/// Returns an empty list when no persisted state has been loaded or it has no recent list.
		/// </summary>
		public List<string> GetPersistedRecentList()
		{
			if (this.localPersistence == null || this.localPersistence.RecentList == null)
			{
				return new List<string>();
			}
			return this.localPersistence.RecentList;
		}

		/// <summary>
		/// A null recentList falls back to the one in localPersistence. Building the snapshot needs
		/// organizationManager to be set; any failure, including that one, is only logged under the
		/// "[locallist]" tag and not rethrown, so a failed save leaves the previous file as it was.
		/// </summary>
		public void SaveLocalState(List<string> recentList, ObjectManager<string, int> counts)
		{
			try
			{
				if (recentList == null)
				{
					if (this.localPersistence != null)
					{
						recentList = this.localPersistence.RecentList;
					}
				}
				// The organization items are stored with the manager's version so the snapshot
				// records which version it holds.
				OrganizationBag<TOrgItem> organizationBag = new OrganizationBag<TOrgItem>(this.organizationManager.GetItems(), this.organizationManager.Version);
				// Users are taken read-only and counts are flattened by ToPairList, because the
				// snapshot holds them as a flat string list.
				UserLocalPersistence<TUser, TGroup, TOrgItem> userLocalPersistence = new UserLocalPersistence<TUser, TGroup, TOrgItem>(this.userManager.GetAllReadonly(), this.groupManager.GetAll(), recentList, this.recentEntries, organizationBag, this.ToPairList(counts));
				userLocalPersistence.Save(this.persistencePath);
			}
			catch (Exception ex)
			{
				this.logger.Log(ex, "[locallist]", ErrorLevel.Standard);
			}
		}

		/// <summary>
		/// Flattens the table as key, value, key, value; e.g. {"a"→3, "b"→5} becomes
		/// ["a","3","b","5"], the layout ParsePairList reads back.
		/// </summary>
		private List<string> ToPairList(ObjectManager<string, int> counts)
		{
			List<string> list = new List<string>();
			List<string> keyList = counts.GetKeyList();
			foreach (string text in keyList)
			{
				int value = counts.Get(text);
				list.Add(text);
				list.Add(value.ToString());
			}
			return list;
		}

		/// <summary>
		/// Reverses ToPairList: every even index is a key and the following entry its integer
		/// value. An odd-length list runs pairs[i + 1] past the end, and a value that is not an
		/// integer makes int.Parse throw.
		/// </summary>
		private ObjectManager<string, int> ParsePairList(List<string> pairs)
		{
			ObjectManager<string, int> objectManager = new ObjectManager<string, int>();
			for (int i = 0; i < pairs.Count; i++)
			{
				if (i % 2 != 1)
				{
					objectManager.Add(pairs[i], int.Parse(pairs[i + 1]));
				}
			}
			return objectManager;
		}

		public void StartSync()
		{
			// With more than one cached user the incremental loader runs; with zero or one (for
			// example only Self) everything is loaded. The thread gets no argument and is a
			// foreground thread, as new threads are by default.
			this.syncThread = ((this.userManager.Count > 1) ? new Thread(new ParameterizedThreadStart(this.LoadContactsIncrementally)) : new Thread(new ParameterizedThreadStart(this.LoadContactsFully)));
			this.syncThread.Start();
		}

		public IUnit FindUnit(string unitID)
		{
			// The recognizer decides the kind from the ID alone; anything that is neither user nor
			// group is looked up in the organization manager.
			UnitType unitType = this.unitTypeRecognizer.Recognize(unitID);
			if (unitType == UnitType.User)
			{
				return this.userManager.Get(unitID);
			}
			if (unitType == UnitType.Group)
			{
				return this.groupManager.Get(unitID);
			}
			return this.organizationManager.Get(unitID);
		}

		/// <summary>
		/// Unlike FindUnit, users and groups go through GetOrLoadUser and GetOrLoadGroup, so a unit
		/// not yet cached may be loaded rather than returned as null.
		/// </summary>
		public IUnit FindUnitAndLoad(string unitID)
		{
			UnitType unitType = this.unitTypeRecognizer.Recognize(unitID);
			if (unitType == UnitType.Group)
			{
				return this.GetOrLoadGroup(unitID, false);
			}
			if (unitType == UnitType.User)
			{
				return this.GetOrLoadUser(unitID);
			}
			return this.organizationManager.Get(unitID);
		}

		public List<TUser> GetAllUsers()
		{
			return this.userManager.GetAll();
		}

		/// <summary>
		/// Matches by exact, case-sensitive equality on ID or Name, so several users sharing one
		/// name are all returned.
		/// </summary>
		public List<TUser> FindUsersByIdOrName(string key)
		{
			List<TUser> list = new List<TUser>();
			foreach (TUser user in this.userManager.GetAllReadonly())
			{
				if (user.ID == key || user.Name == key)
				{
					list.Add(user);
				}
			}
			return list;
		}

		/// <summary>
		/// An exact ID match that is also Self's friend wins alone; e.g. key "10" returns just user
		/// "10". Otherwise every cached friend whose ID contains the key is returned, e.g. "101"
		/// and "210".
		/// </summary>
		public List<TUser> FindUserOrFriends(string key)
		{
			List<TUser> list = new List<TUser>();
			List<TUser> allReadonly = this.userManager.GetAllReadonly();
			// Uses IsFriend(key) here, equal to user.ID because the IDs match.
			TUser exactUser = allReadonly.Find(user => user.ID == key && this.GetSelf().IsFriend(key));
			if (exactUser != null)
			{
				list.Add(exactUser);
				return list;
			}
			foreach (TUser user in allReadonly)
			{
				if (user.ID.Contains(key) && this.GetSelf().IsFriend(user.ID))
				{
					list.Add(user);
				}
			}
			return list;
		}

		/// <summary>
		/// Same two-step search as FindUserOrFriends, restricted to groups listed in Self's
		/// GroupList: an exact ID match first, then IDs containing the key.
		/// </summary>
		public List<TGroup> FindGroupsByKey(string key)
		{
			List<TGroup> list = new List<TGroup>();
			List<TGroup> allReadonly = this.groupManager.GetAllReadonly();
			TGroup exactGroup = allReadonly.Find(group => group.ID == key && this.GetSelf().GroupList.Contains(key));
			if (exactGroup != null)
			{
				list.Add(exactGroup);
				return list;
			}
			foreach (TGroup group in allReadonly)
			{
				if (group.ID.Contains(key) && this.GetSelf().GroupList.Contains(group.ID))
				{
					list.Add(group);
				}
			}
			return list;
		}

		/// <summary>
		/// Changes only cached users and raises no status events, so listeners are not told of this
		/// bulk change.
		/// </summary>
		public void SetAllUsersOffline()
		{
			foreach (TUser user in this.userManager.GetAll())
			{
				user.UserStatus = UserStatus.OffLine;
			}
		}

		public List<string> GetUserIds()
		{
			return this.userManager.GetKeyList();
		}

		/// <summary>
		/// Returns null when the user is neither cached nor loadable.
		/// </summary>
		public string GetUserName(string userID)
		{
			TUser user = this.GetOrLoadUser(userID);
			if (user == null)
			{
				return null;
			}
			return user.Name;
		}

		public bool ContainsUser(string userID)
		{
			return this.userManager.Contains(userID);
		}

		/// <summary>
		/// For Self, only Self's status changes and selfStatusChanged fires. Other users are
		/// updated only if cached; unknown IDs are ignored.
		/// </summary>
		public void SetUserStatus(string userID, UserStatus status)
		{

			if (userID == this.Self.ID)
			{
				this.Self.UserStatus = status;

				if (this.selfStatusChanged != null)
				{
					this.selfStatusChanged();
					return;
				}
			}
			else
			{
				TUser user = this.userManager.Get(userID);
				if (user != null)
				{
					user.UserStatus = status;

					if (this.userStatusChanged != null)
					{
						this.userStatusChanged(user);
					}
					// Runs the main window's SetElementVisible through DelegateRunner with true
					// only when the new status is Busy, and it runs even when no status handler is
					// attached.
					DelegateRunner.RunAction2<string, bool>(new Action<string, bool>(LoginWindow.mainWin.SetElementVisible), userID, status == UserStatus.Busy);
				}
			}
		}

		/// <summary>
		/// Loads the unit when needed so a comment can be set on a user or group not yet cached;
		/// the event fires only if a unit was found.
		/// </summary>
		public void SetUnitComment(string unitID, string commentName)
		{
			IUnit iunit = this.FindUnitAndLoad(unitID);
			if (iunit != null)
			{
				iunit.CommentName = commentName;
				if (this.unitCommentChanged != null)
				{
					this.unitCommentChanged(iunit);
				}
			}
		}

		/// <summary>
		/// AddUser, AddUserLocal and RegisterUser all put the user in the cache; they differ only
		/// in which event they raise (contactAdded, userAdded, userRegistered).
		/// </summary>
		public void AddUser(TUser user)
		{
			this.userManager.Add(user.ID, user);
			if (this.contactAdded != null)
			{
				this.contactAdded(user);
			}
		}

		/// <summary>
		/// When Self is the target nothing is removed; subscribers get the operator ID through
		/// selfRemoved to react to their own removal.
		/// </summary>
		public void RemoveUser(string userID, string operatorID)
		{
			if (userID == this.Self.ID)
			{
				if (this.selfRemoved != null)
				{
					this.selfRemoved(operatorID);
					return;
				}
			}
			else
			{
				TUser user = this.userManager.Get(userID);
				if (user == null)
				{
					return;
				}
				// Members are stripped from every group first, one MemberRemove event per group,
				// while the user is still cached, so group handlers can still look the user up.
				foreach (TGroup group in this.groupManager.GetAllReadonly())
				{
					if (group.MemberList.Contains(userID))
					{
						group.RemoveMember(userID);
						if (this.groupChanged != null)
						{
							this.groupChanged(group, GroupChangedType.MemberRemove, operatorID, userID);
						}
					}
				}
				this.userManager.Remove(userID);
				if (this.contactRemoved != null)
				{
					// The user object fetched before removal is passed, since the cache no longer
					// holds it.
					this.contactRemoved(user);
				}
			}
		}

		public void AddUserLocal(TUser user)
		{
			this.userManager.Add(user.ID, user);
			if (this.userAdded != null)
			{
				this.userAdded(user);
			}
		}

		/// <summary>
		/// Same Self/other split as the other updates: Self always changes, another user only when
		/// cached, and the version is stored with the new image.
		/// </summary>
		public void UpdateUserHeadImage(string userID, int headImageIndex, byte[] headImage, int version)
		{

			if (this.Self.ID == userID)
			{

				this.Self.ChangeHeadImage(headImageIndex, headImage);
				this.Self.Version = version;

				if (this.selfInfoChanged != null)
				{
					this.selfInfoChanged();
					return;
				}
			}
			else
			{
				TUser user = this.userManager.Get(userID);
				if (user != null)
				{
					user.ChangeHeadImage(headImageIndex, headImage);
					user.Version = version;
					if (this.userInfoChanged != null)
					{
						this.userInfoChanged(user);
					}
				}
			}
		}

		public void UpdateUserInfo(string userID, string name, string signature, string orgID, string position, int version, string phone = null)
		{
			// The main window refreshes before the cached fields change, so it is asked to
			// redisplay before the new values are in place.
			LoginWindow.mainWin.RefreshUserDisplay(userID);
			if (this.Self.ID == userID)
			{
				this.Self.Name = name;
				this.Self.Signature = signature;
				this.Self.OrgID = orgID;
				this.Self.Position = position;
				this.Self.Version = version;
				// A null phone leaves the existing phone as it was; UpdateUserPhone relies on this
				// by passing the current values for every other field.
				if (phone != null)
				{
					this.Self.Phone = phone;
				}

				if (this.selfInfoChanged != null)
				{
					this.selfInfoChanged();
					return;
				}
			}
			else
			{
				TUser user = this.userManager.Get(userID);
				if (user != null)
				{
					user.Name = name;
					user.Signature = signature;
					user.OrgID = orgID;
                    user.Version = version;
					user.Position = position;
                    if (phone != null)
					{
						user.Phone = phone;
					}

					if (this.userInfoChanged != null)
					{
						this.userInfoChanged(user);
					}
				}
			}
		}

		/// <summary>
		/// Only cached users are handled; an ID missing from userManager, Self's included, returns
		/// without change. The version passed is the user's current one.
		/// </summary>
		public void UpdateUserPhone(string userID, string phone)
		{
			TUser user = this.userManager.Get(userID);
			if (user == null)
			{
				return;
			}
			this.UpdateUserInfo(userID, user.Name, user.Signature, user.OrgID, user.Position, user.Version, phone);
		}

		/// <summary>
		/// Self's change is reported through businessInfoChanged with only the dictionary; others
		/// through userBusinessInfoChanged with the user as well.
		/// </summary>
		public void UpdateUserBusinessInfo(string userID, Dictionary<string, string> businessInfo, int version)
		{

			if (this.Self.ID == userID)
			{

				this.Self.UpdateBusinessInfo(businessInfo);
				this.Self.Version = version;

				if (this.businessInfoChanged != null)
				{
					this.businessInfoChanged(businessInfo);
					return;
				}
			}
			else
			{
				TUser user = this.userManager.Get(userID);
				if (user != null)
				{
					user.UpdateBusinessInfo(businessInfo);
					user.Version = version;
					if (this.userBusinessInfoChanged != null)
					{
						this.userBusinessInfoChanged(user, businessInfo);
					}
				}
			}
		}

		/// <summary>
		/// Changes no data; it only raises the info-changed event again, loading the user first
		/// when not cached.
		/// </summary>
		public void RefreshUser(string userID)
		{
			if (userID == this.Self.ID)
			{

				if (this.selfInfoChanged != null)
				{
					this.selfInfoChanged();
					return;
				}
			}
			else
			{
				TUser user = this.GetOrLoadUser(userID);
				if (user != null)
				{
					if (this.userInfoChanged != null)
					{
						this.userInfoChanged(user);
					}
				}
			}
		}

		/// <summary>
		/// Returns false when a group or user with that ID is already cached and true once added.
		/// Units of any other type return true without being stored.
		/// </summary>
		public bool AddUnit(IUnit unit)
		{
			if (unit.UnitType == UnitType.Group)
			{
				if (this.groupManager.Contains(unit.ID))
				{
					return false;
				}
				// The casts assume a Group unit is a TGroup and a User unit a TUser; otherwise
				// they throw InvalidCastException.
				this.groupManager.Add(unit.ID, (TGroup)unit);
				return true;
			}
			else
			{
				if (unit.UnitType != UnitType.User)
				{
					return true;
				}
				if (this.userManager.Contains(unit.ID))
				{
					return false;
				}
				this.userManager.Add(unit.ID, (TUser)unit);
				return true;
			}
		}

		/// <summary>
		/// Users are matched by IsUser and groups by UnitType; any other unit is ignored.
		/// </summary>
		public void RemoveUnit(IUnit unit)
		{
			if (!unit.IsUser)
			{
				if (unit.UnitType != UnitType.Group)
				{
					return;
				}
				this.groupManager.Remove(unit.ID);
				return;
			}
			else
			{
				this.userManager.Remove(unit.ID);
				return;
			}
		}

		public void RegisterUser(TUser user)
		{
			this.userManager.Add(user.ID, user);
			if (this.userRegistered != null)
			{
				this.userRegistered(user);
			}
		}

		/// <summary>
		/// When organizations are disabled, the user stays cached while any group still lists them
		/// as a member, and is removed otherwise. With organizations enabled the cache is left as
		/// is. userDeleted fires in every case.
		/// </summary>
		public void DeleteUser(string userID)
		{
			if (!AppConfiguration.Options.OrgEnabled)
			{
				bool flag = false;
				foreach (TGroup group in this.groupManager.GetAll())
				{
					if (group.MemberList.Contains(userID))
					{
						flag = true;
						break;
					}
				}
				if (!flag)
				{
					this.userManager.Remove(userID);
				}
			}
			if (this.userDeleted != null)
			{
				this.userDeleted(userID);
			}
		}

		/// <summary>
		/// Adds to the cache without raising any event; NotifyGroupCreated raises the Create event
		/// separately.
		/// </summary>
		public void AddGroup(TGroup group)
		{
			this.groupManager.Add(group.ID, group);
		}

		public List<TGroup> GetAllGroups()
		{
			return this.groupManager.GetAll();
		}

		public void RemoveGroup(string groupID)
		{
			this.groupManager.Remove(groupID);
		}

		/// <summary>
		/// Does nothing if the group is not cached yet, so AddGroup must come first.
		/// </summary>
		public void NotifyGroupCreated(string groupID, string operatorID)
		{
			TGroup group = this.groupManager.Get(groupID);
			if (group == null)
			{
				return;
			}
			this.groupChanged(group, GroupChangedType.Create, operatorID, null);
		}

		/// <summary>
		/// Self leaves the group even when it is not cached. The Dissolve event is raised before
		/// the group leaves the cache, so handlers can still find it there.
		/// </summary>
		public void QuitGroup3(string groupID, string operatorID)
		{
			this.GetSelf().QuitGroup(groupID);
			TGroup group = this.groupManager.Get(groupID);
			if (group == null)
			{
				return;
			}
			this.groupChanged(group, GroupChangedType.Dissolve, operatorID, null);
			this.groupManager.Remove(groupID);
		}

		/// <summary>
		/// Duplicate or unknown-group requests are ignored; the new member is passed as both
		/// operator and member.
		/// </summary>
		public void AddGroupMember(string groupID, string memberID)
		{
			TGroup group = this.groupManager.Get(groupID);
			if (group == null)
			{
				return;
			}
			if (group.MemberList.Contains(memberID))
			{
				return;
			}
			group.AddMember(memberID);
			if (this.groupChanged != null)
			{
				this.groupChanged(group, GroupChangedType.MemberAdd, memberID, memberID);
			}
		}

		/// <summary>
		/// If Self is among the invited, a single Invite event for Self is raised and the member
		/// list is left as is. Otherwise each ID not already a member is added with its own
		/// MemberInvite event; existing members are skipped.
		/// </summary>
		public void AddGroupMembers(string groupID, string operatorID, List<string> memberIDs)
		{
			TGroup group = this.GetOrLoadGroup(groupID, false);
			if (memberIDs.Contains(this.Self.ID))
			{
				if (this.groupChanged != null)
				{
					this.groupChanged(group, GroupChangedType.Invite, operatorID, this.Self.ID);
					return;
				}
			}
			else
			{
				foreach (string memberID in memberIDs)
				{
					if (!group.MemberList.Contains(memberID))
					{
						group.AddMember(memberID);
						if (this.groupChanged != null)
						{
							this.groupChanged(group, GroupChangedType.MemberInvite, operatorID, memberID);
						}
					}
				}
			}
		}

		/// <summary>
		/// If Self is among the kicked, the whole group is dropped from the cache and one Kick
		/// event for Self follows. Otherwise each listed ID is removed and a MemberKick event is
		/// raised for it, even if it was not a member.
		/// </summary>
		public void RemoveGroupMembers(string groupID, string operatorID, List<string> memberIDs)
		{
			TGroup group = this.groupManager.Get(groupID);
			if (group == null)
			{
				return;
			}
			if (memberIDs.Contains(this.Self.ID))
			{
				this.groupManager.Remove(groupID);
				if (this.groupChanged != null)
				{
					this.groupChanged(group, GroupChangedType.Kick, operatorID, this.Self.ID);
					return;
				}
			}
			else
			{
				foreach (string memberID in memberIDs)
				{
					group.RemoveMember(memberID);
					if (this.groupChanged != null)
					{
						this.groupChanged(group, GroupChangedType.MemberKick, operatorID, memberID);
					}
				}
			}
		}

		/// <summary>
		/// Non-members and unknown groups are ignored. When Self leaves, the group is reported as
		/// Dissolve before it leaves the cache; any other member gets MemberQuit with itself as
		/// operator.
		/// </summary>
		public void RemoveGroupMember(string groupID, string memberID)
		{
			TGroup group = this.groupManager.Get(groupID);
			if (group == null)
			{
				return;
			}
			if (!group.MemberList.Contains(memberID))
			{
				return;
			}
			if (memberID == this.Self.ID)
			{
				this.groupChanged(group, GroupChangedType.Dissolve, memberID, null);
				this.groupManager.Remove(groupID);
				return;
			}
			group.RemoveMember(memberID);
			if (this.groupChanged != null)
			{
				this.groupChanged(group, GroupChangedType.MemberQuit, memberID, memberID);
			}
		}

		/// <summary>
		/// Scans cached users and stops at the first whose OrgID equals orgID; users not yet loaded
		/// are not counted.
		/// </summary>
		public bool HasUserInOrganization(string orgID)
		{
			foreach (TUser current in this.userManager.GetAllReadonly())
			{
				IUser user = current;
				if (user.OrgID == orgID)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Passed to UserLocalPersistence.Save as the target path.
		/// </summary>
		private string persistencePath;

		private int limit;

		/// <summary>
		/// Keyed by user ID; the shared cache behind every user lookup and update above.
		/// </summary>
		private ObjectManager<string, TUser> userManager;

		/// <summary>
		/// Keyed by group ID; groups removed from it disappear from every search above.
		/// </summary>
		private ObjectManager<string, TGroup> groupManager;

		private OrganizationManager<TOrgItem> organizationManager;

		/// <summary>
		/// State loaded from disk earlier; its RecentList is the fallback for SaveLocalState and
		/// the source for GetPersistedRecentList.
		/// </summary>
		private UserLocalPersistence<TUser, TGroup, TOrgItem> localPersistence;

		private IAgileLogger logger;

		/// <summary>
		/// Maps a unit ID to User, Group or another type, choosing the cache FindUnit and
		/// FindUnitAndLoad search.
		/// </summary>
		private IUnitTypeRecognizer unitTypeRecognizer;

		/// <summary>
		/// The events below are raised only inside this class and are subscribed to only through
		/// the Add/Remove methods above.
		/// </summary>
		private event CbGeneric<Dictionary<string, string>> businessInfoChanged;

		private event CbGeneric selfInfoChanged;

		private event CbGeneric selfStatusChanged;

		private event CbGeneric<string> selfRemoved;

		private event CbGeneric selfRefreshed;

		private event CbGeneric dataRefreshed;

		private event CbGeneric<TUser> userAdded;

		private event CbGeneric<TUser> userRegistered;

		private event CbGeneric<TUser> contactAdded;

		private event CbGeneric<TUser> contactRemoved;

		private event CbGeneric<TGroup, GroupChangedType, string, string> groupChanged;

		private event CbGeneric<string, string, string> systemMessageReceived;

		private event CbGeneric<int, int> serverVersionChanged;

		private event CbGeneric<string> chatMessageReceived;

		private event CbGeneric<string> alertReceived;

		private event CbGeneric<string, string> nameChanged;

		private event CbGeneric<TUser, Dictionary<string, string>> userBusinessInfoChanged;

		private event CbGeneric<TUser> userInfoChanged;

		private event CbGeneric<TUser> userStatusChanged;

		private event CbGeneric<string> userDeleted;

		private event CbGeneric<IUnit> unitCommentChanged;

		/// <summary>
		/// Most update methods compare IDs against Self.ID, so Self must be set before they are
		/// called.
		/// </summary>
		protected TUser Self;

		/// <summary>
		/// Saved next to the persisted recent list as a separate list, and returned by
		/// GetRecentEntries.
		/// </summary>
		private List<string> recentEntries;

		/// <summary>
		/// Holds the thread started by StartSync; each call replaces it with a new thread.
		/// </summary>
		private Thread syncThread;
	}
}
