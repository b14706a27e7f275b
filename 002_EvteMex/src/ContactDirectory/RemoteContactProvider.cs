/*
 * Fetches contact data for the current user from a remote side. Each lookup sends a request-type
 * code with a byte payload through the engine's custom query channel, then reads the reply with
 * the compact property serializer. Each protected override supplies one kind of lookup to the base
 * store: the organization tree, single or listed users and groups, all contact IDs, or real-time
 * contact data. The three fields set in the constructor are the only shared state, and every Load
 * method reads the engine and the request-type table from them.
 */
namespace ContactDirectory
{
    /// <summary>
    /// TUser must be a reference type so that LoadUser can return null, and all three types need a
    /// parameterless constructor.
    /// </summary>
    internal class RemoteContactProvider<TUser, TGroup, TOrgItem> : TalkClient.Contacts.ContactStoreBase<TUser, TGroup, TOrgItem>
        where TUser : class, TalkBase.IUser, new()
        where TGroup : TalkBase.IGroup, new()
        where TOrgItem : TalkBase.IOrgItem, new()
    {
        /// <summary>
        /// Supplies the current user ID and the query channel that every Load method uses.
        /// </summary>
        ESPlus.Rapid.IRapidPassiveEngine rapidPassiveEngine;
        TalkBase.ITalkBaseHelper<TGroup> talkBaseHelper;
        /// <summary>
        /// Table of request-type codes, such as GetOrganization or GetSomeUsers; each Load method
        /// picks one.
        /// </summary>
        TalkBase.TalkBaseInfoTypes infoTypes;

        /// <summary>
        /// The fields are assigned before Initialize, so the Load overrides that read them are
        /// ready if the base calls them during initialization. The store is keyed to the engine's
        /// current user ID.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public RemoteContactProvider(ESPlus.Rapid.IRapidPassiveEngine engine, TalkBase.ITalkBaseHelper<TGroup> helper, TalkBase.TalkBaseInfoTypes types, string persistencePath, ESBasic.Loggers.IAgileLogger logger)
        { rapidPassiveEngine = engine;talkBaseHelper = helper;infoTypes = types;Initialize(rapidPassiveEngine.CurrentUserID, persistencePath, helper, logger); }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override TalkBase.OrganizationManager<TOrgItem> LoadOrganization(int version)
        {
            // The version goes out as the four BitConverter bytes in machine order; version 3 on a
            // little-endian host is sent as 03 00 00 00.
            byte[] data = rapidPassiveEngine.CustomizeOutter.Query(infoTypes.GetOrganization, System.BitConverter.GetBytes(version));
            // A null reply ends the load with a null manager rather than an empty one.
            if (data == null)
            {
                return null;
            }
            TalkBase.OrganizationBag<TOrgItem> bag = ESPlus.Serialization.CompactPropertySerializer.Default.Deserialize<TalkBase.OrganizationBag<TOrgItem>>(data, 0);
            // The manager takes the version carried in the reply, not the version that was asked
            // for.
            TalkBase.OrganizationManager<TOrgItem> manager = new TalkBase.OrganizationManager<TOrgItem>(bag.ItemList, bag.Version);
            return manager;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override TUser LoadUser(string userID)
        {
            // The user ID travels as UTF-8 bytes; "u1" is sent as the two bytes 0x75 0x31.
            byte[] data = rapidPassiveEngine.CustomizeOutter.Query(infoTypes.GetUserInfo, System.Text.Encoding.UTF8.GetBytes(userID));
            if (data == null)
            {
                // A null reply yields a null user, which the class constraint on TUser permits.
                return null;
            }
            return ESPlus.Serialization.CompactPropertySerializer.Default.Deserialize<TUser>(data, 0);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override TGroup LoadGroup(string groupID)
        {
            // Uses the same UTF-8 ID payload as LoadUser, sent with the group request code.
            byte[] data = rapidPassiveEngine.CustomizeOutter.Query(infoTypes.GetGroup, System.Text.Encoding.UTF8.GetBytes(groupID));
            return ESPlus.Serialization.CompactPropertySerializer.Default.Deserialize<TGroup>(data, 0);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override System.Collections.Generic.List<TGroup> LoadAllGroups()
        {
            // The "all" queries carry a null payload, so the request code alone selects what comes
            // back.
            byte[] data = rapidPassiveEngine.CustomizeOutter.Query(infoTypes.GetMyGroups, null);
            return ESPlus.Serialization.CompactPropertySerializer.Default.Deserialize<System.Collections.Generic.List<TGroup>>(data, 0);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override System.Collections.Generic.List<TGroup> LoadGroupsById(System.Collections.Generic.List<string> groupIDs)
        {
            // The ID list is packed with the same compact serializer before sending, and the reply
            // is read as a list of groups.
            byte[] data = rapidPassiveEngine.CustomizeOutter.Query(infoTypes.GetSomeGroups, ESPlus.Serialization.CompactPropertySerializer.Default.Serialize<System.Collections.Generic.List<string>>(groupIDs));
            return ESPlus.Serialization.CompactPropertySerializer.Default.Deserialize<System.Collections.Generic.List<TGroup>>(data, 0);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override TalkBase.ContactRTDatas LoadContactRtData()
        {
            byte[] data = rapidPassiveEngine.CustomizeOutter.Query(infoTypes.GetContactsRTData, null);
            // The reply is deserialized as ContactsRTDataContract and handed back as the base
            // type's ContactRTDatas.
            return ESPlus.Serialization.CompactPropertySerializer.Default.Deserialize<TalkBase.ContactsRTDataContract>(data, 0);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override System.Collections.Generic.List<TUser> LoadUsersById(System.Collections.Generic.List<string> userIDs)
        {
            // Mirrors LoadGroupsById: a serialized ID list goes out and a list of users comes
            // back.
            byte[] data = rapidPassiveEngine.CustomizeOutter.Query(infoTypes.GetSomeUsers, ESPlus.Serialization.CompactPropertySerializer.Default.Serialize<System.Collections.Generic.List<string>>(userIDs));
            return ESPlus.Serialization.CompactPropertySerializer.Default.Deserialize<System.Collections.Generic.List<TUser>>(data, 0);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override System.Collections.Generic.List<TUser> LoadAllUsers()
        {
            // Returns full user objects, while LoadAllContactIDs below returns only their IDs.
            byte[] data = rapidPassiveEngine.CustomizeOutter.Query(infoTypes.GetAllContacts, null);
            return ESPlus.Serialization.CompactPropertySerializer.Default.Deserialize<System.Collections.Generic.List<TUser>>(data, 0);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override System.Collections.Generic.List<string> LoadAllContactIDs()
        {
            // Uses the same null-payload form, with the reply read back as a plain list of ID
            // strings.
            byte[] data = rapidPassiveEngine.CustomizeOutter.Query(infoTypes.GetAllContactIDs, null);
            return ESPlus.Serialization.CompactPropertySerializer.Default.Deserialize<System.Collections.Generic.List<string>>(data, 0);
        }
    }
}
