// Part of the chat server stand-in (stubs/ChatServer): answers the organisation admin window
// (AppShell.MainWindow2): departments added, renamed and deleted (kept, the tree's version
// bumped, passed on to the other users), users registered by the admin (query 21), changed by
// the admin (query 2031), enabled, disabled or deleted (ChangeUserState), and system messages
// to everyone or to a unit.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ESFramework;
using ESFramework.Wire;
using EvteMex;
using TalkBase;

namespace ChatServer
{
    public partial class TalkHandlers
    {
        /// <summary>A user's registration (business type 21: RegisterWindow, opened by the admin from the user list or by a new user).</summary>
        public const int RegisterUserType = 21;

        private void RegisterAdmin()
        {
            TalkBaseInfoTypes t = this.InfoTypes;
            this.server.RegisterMessage(t.AddOrgItem, (s, frame) => this.ChangeOrganization(s, frame, o => this.server.Store.Organization.Add(new OrgRecord { ID = o.ID, Name = o.Name, ParentID = o.ParentID })));
            this.server.RegisterMessage(t.UpdateOrgItem, (s, frame) => this.ChangeOrganization(s, frame, o => this.server.Store.GetOrgItem(o.ID).Name = o.Name));
            this.server.RegisterMessage(t.DeleteOrgItem, (s, frame) => this.ChangeOrganization(s, frame, null));
            this.server.Register(RegisterUserType, (s, body) => BitConverter.GetBytes((int)this.RegisterUser(this.Deserialize<RegisterUserContract>(body))));
            this.server.Register(BusinessInfoTypes.ChangeUserInfo4Admin, (s, body) => this.Serialize(this.ChangeUserInfo(this.Deserialize<ChangeUserInfo4Admin>(body))));
            this.server.RegisterMessage(t.ChangeUserState, (s, frame) => this.ChangeUserState(s, this.Deserialize<ChangeUserStateContract>(frame.Body)));
            this.server.RegisterMessage(t.SystemMessage, (s, frame) => this.SendSystemMessage(s, frame, this.server.Store.Users));
            this.server.RegisterMessage(t.SystemMessageInOrg, (s, frame) => this.SendSystemMessage(s, frame, this.GetUsersInOrg(this.Deserialize<SystemMessageInOrgContract>(frame.Body))));
        }

        /// <summary>Adds or renames the department the message carries (a CydebexOrganization), or deletes the one whose ID it carries; then tells the other users.</summary>
        private void ChangeOrganization(Session session, Frame frame, Action<CydebexOrganization> change)
        {
            lock (this.locker)
            {
                if (change == null)
                {
                    this.server.Store.Organization.RemoveAll(o => o.ID == Encoding.UTF8.GetString(frame.Body));
                }
                else
                {
                    change(this.Deserialize<CydebexOrganization>(frame.Body));
                }
                this.server.Store.OrganizationVersion++;
            }
            foreach (UserRecord user in this.server.Store.Users.Where(u => u.UserID != session.UserID).ToList())
            {
                this.server.SendMessage(user.UserID, session.UserID, session.ClientType, frame.InfoType, frame.Body, null);
            }
        }

        private RegisterResult RegisterUser(RegisterUserContract contract)
        {
            UserRecord user = new UserRecord { UserID = contract.UserID, Name = contract.Name, PasswordMD5 = contract.PasswordMD5, OrgID = contract.OrgID, OrgEnabled = true };
            lock (this.locker)
            {
                if (this.server.Store.GetUser(contract.UserID) != null)
                {
                    return RegisterResult.Existed;
                }
                this.server.Store.Users.Add(user);
            }
            byte[] info = this.Serialize(this.GetUser(user.UserID));
            foreach (UserRecord other in this.server.Store.Users.Where(u => u != user).ToList())
            {
                this.server.SendInformation(other.UserID, null, ClientType.Windows, this.InfoTypes.SomeoneRegisteredNotify, info);
            }
            return RegisterResult.Succeed;
        }

        /// <summary>The admin's change to a user's data; an empty password hash keeps the password.</summary>
        private ReturnResultContract ChangeUserInfo(ChangeUserInfo4Admin contract)
        {
            UserRecord user = this.server.Store.GetUser(contract.UserID);
            if (user == null)
            {
                return new ReturnResultContract(false, "No such user.");
            }
            ChangeUserBaseInfoContract notice;
            lock (this.locker)
            {
                user.Name = contract.UserName;
                user.Signature = contract.Signature;
                user.OrgID = contract.OrgID;
                user.Phone = contract.Phone;
                user.Position = contract.Position;
                if (!string.IsNullOrEmpty(contract.PasswordMD5))
                {
                    user.PasswordMD5 = contract.PasswordMD5;
                }
                notice = new ChangeUserBaseInfoContract(user.UserID, user.Name, user.Signature, user.OrgID, user.Position) { UserLatestVersion = ++user.Version };
            }
            this.TellContacts(user.UserID, this.InfoTypes.UserBaseInfoChanged, this.Serialize(notice), true);
            return new ReturnResultContract(true, null);
        }

        /// <summary>Keeps the account's new state (Inactive: disabled, IsHidden: deleted; neither logs on) and tells the user, the state in the tag.</summary>
        private void ChangeUserState(Session session, ChangeUserStateContract contract)
        {
            UserRecord user = this.server.Store.GetUser(contract.UserID);
            if (user == null)
            {
                return;
            }
            lock (this.locker)
            {
                user.State = contract.UserState;
            }
            this.server.SendMessage(user.UserID, session.UserID, session.ClientType, this.InfoTypes.UserStateChanged, null, ((int)contract.UserState).ToString());
        }

        /// <summary>The users of the unit the message names (AddServiceLocation), and of its sub-units too when IsForAllOrg.</summary>
        private List<UserRecord> GetUsersInOrg(SystemMessageInOrgContract contract)
        {
            List<string> units = new List<string> { contract.AddServiceLocation };
            for (int i = 0; contract.IsForAllOrg && i < units.Count; i++)
            {
                units.AddRange(this.server.Store.Organization.Where(o => o.ParentID == units[i]).Select(o => o.ID));
            }
            return this.server.Store.Users.Where(u => units.Contains(u.OrgID)).ToList();
        }

        /// <summary>Delivers the system message to these users but the sender, or keeps it for those offline.</summary>
        private void SendSystemMessage(Session session, Frame frame, List<UserRecord> users)
        {
            foreach (UserRecord user in users.Where(u => u.UserID != session.UserID).ToList())
            {
                if (this.server.IsOnline(user.UserID))
                {
                    this.server.SendMessage(user.UserID, session.UserID, session.ClientType, frame.InfoType, frame.Body, null);
                    continue;
                }
                lock (this.locker)
                {
                    if (!this.offlineMessages.ContainsKey(user.UserID))
                    {
                        this.offlineMessages[user.UserID] = new List<OfflineMessage>();
                    }
                    this.offlineMessages[user.UserID].Add(new OfflineMessage { SourceUserID = session.UserID, InformationType = frame.InfoType, Information = frame.Body, TimeTransfer = DateTime.Now });
                }
            }
        }
    }
}
