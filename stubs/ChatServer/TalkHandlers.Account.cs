// Part of the chat server stand-in (stubs/ChatServer): the user's own account. Changing the
// password, the business queries of AccountServices.ApiClient (10 SendSmsCode, 22 QueryText, 23
// ChangePhone, with 24 PhoneChanged pushed to the contacts; 21, a registration, is answered in
// TalkHandlers.Admin.cs) and the command logons of the SMS-code button and the password-reset dialog. An SMS gateway is an outside
// service: the code that would be sent is kept in SmsCodes, by phone, and nothing is sent.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using EvteMex;
using TalkBase;

namespace ChatServer
{
    public partial class TalkHandlers
    {
        private readonly Random random = new Random();

        /// <summary>The last SMS code "sent" to each phone, until it is used.</summary>
        public Dictionary<string, string> SmsCodes { get; } = new Dictionary<string, string>();

        private void RegisterAccount()
        {
            this.server.Register(this.InfoTypes.ChangePassword, (s, body) => BitConverter.GetBytes((int)this.ChangePassword(s.UserID, this.Deserialize<ChangePasswordContract>(body))));
            this.server.Register(BusinessInfoTypes.SendSmsCode, (s, body) => BitConverter.GetBytes(this.SendSmsCode(this.Deserialize<SendSmsCodeContract>(body).Phone)));
            this.server.Register(BusinessInfoTypes.QueryText, (s, body) => this.QueryPhone(Encoding.UTF8.GetString(body)));
            this.server.Register(BusinessInfoTypes.ChangePhone, (s, body) => BitConverter.GetBytes((int)this.ChangePhone(s.UserID, this.Deserialize<ChangePhoneContract>(body))));
            this.server.CommandLogon = this.CommandLogon;
        }

        private ChangePasswordResult ChangePassword(string userID, ChangePasswordContract contract)
        {
            UserRecord user = this.server.Store.GetUser(userID);
            lock (this.locker)
            {
                if (!this.server.Store.CheckPassword(user, contract.OldPasswordMD5))
                {
                    return ChangePasswordResult.OldPasswordWrong;
                }
                user.PasswordMD5 = contract.NewPasswordMD5;
            }
            return ChangePasswordResult.Succeed;
        }

        private bool SendSmsCode(string phone)
        {
            lock (this.locker)
            {
                this.SmsCodes[phone] = this.random.Next(100000, 1000000).ToString();
            }
            return true;
        }

        /// <summary>Whether the code is the one sent to the phone; a matching code is used up.</summary>
        private bool TakeSmsCode(string phone, string code)
        {
            lock (this.locker)
            {
                string sent;
                return phone != null && this.SmsCodes.TryGetValue(phone, out sent) && sent == code && this.SmsCodes.Remove(phone);
            }
        }

        /// <summary>How the user gets a password back: the user's phone.</summary>
        private byte[] QueryPhone(string userID)
        {
            UserRecord user = this.server.Store.GetUser(userID);
            return user == null ? null : Encoding.UTF8.GetBytes(user.Phone);
        }

        /// <summary>Binds the phone (an empty one unbinds the current phone) with the code sent to it, and tells the contacts.</summary>
        private ChangePhoneResult ChangePhone(string userID, ChangePhoneContract contract)
        {
            UserRecord user = this.server.Store.GetUser(userID);
            string phone = contract.Phone ?? "";
            if (phone != "" && this.server.Store.Users.Any(u => u.Phone == phone && u != user))
            {
                return ChangePhoneResult.PhoneExisted;
            }
            if (!this.TakeSmsCode(phone == "" ? user.Phone : phone, contract.SmsCode))
            {
                return ChangePhoneResult.CodeInvalid;
            }
            lock (this.locker)
            {
                user.Phone = phone;
            }
            this.TellContacts(userID, 24, this.Serialize(new PhoneChangedContract { UserID = userID, NewPhone = phone }), false);
            return ChangePhoneResult.Succeed;
        }

        /// <summary>
        /// The SMS-code logon (the password-reset dialog's "&lt;RESET PASSWORD&gt;" and the phone) and
        /// the password-reset logon (its command prefix, the client's own hidden string, then the
        /// account, the new password's hash and the code); null for any other logon.
        /// </summary>
        private string CommandLogon(string userID, string password)
        {
            if (password == "<RESET PASSWORD>" + userID)
            {
                this.SendSmsCode(userID);
                return "成功";
            }
            string resetCommand = Resources.StringDecryptor.GetStringAt(24642);
            if (password == null || !password.StartsWith(resetCommand))
            {
                return null;
            }
            XElement command = XElement.Parse("<Reset>" + password.Substring(resetCommand.Length) + "</Reset>");
            string account = (string)command.Element("USERID");
            UserRecord user = this.server.Store.Users.FirstOrDefault(u => u.Phone != "" && u.Phone == account);
            if (user == null)
            {
                return ResetPasswordResult.NotExist.ToString();
            }
            if (!this.TakeSmsCode(account, (string)command.Element("SMSCODE")))
            {
                return ResetPasswordResult.CodeInvalid.ToString();
            }
            lock (this.locker)
            {
                user.PasswordMD5 = (string)command.Element("PASSWORD");
            }
            return ResetPasswordResult.Success + "@" + user.UserID;
        }
    }
}
