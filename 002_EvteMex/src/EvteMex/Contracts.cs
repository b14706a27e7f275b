using System;
using System.Collections.Generic;
using TalkBase;

namespace EvteMex
{
    /// <summary>One page of friend requests.</summary>
    public class AddFriendRequestPage
    {
        public AddFriendRequestPage()
        {
            this.AddFriendRequestList = new List<AddFriendRequest>();
        }

        public int TotalCount { get; set; }
        public int PageIndex { get; set; }
        public List<AddFriendRequest> AddFriendRequestList { get; set; }
    }

    /// <summary>One page of requests to join groups.</summary>
    public class AddGroupRequestPage
    {
        public AddGroupRequestPage()
        {
            this.AddGroupRequestList = new List<AddGroupRequest>();
        }

        public int TotalCount { get; set; }
        public int PageIndex { get; set; }
        public List<AddGroupRequest> AddGroupRequestList { get; set; }
    }

    /// <summary>A member banned from speaking in a group, until EnableTime.</summary>
    public class GroupBan
    {
        public string GroupID { get; set; }
        public string UserID { get; set; }
        public string OperatorID { get; set; }
        public string Comment { get; set; }
        public DateTime CreateTime { get; set; }
        public DateTime EnableTime { get; set; }
    }

    /// <summary>Asks the server to send an SMS code to a phone.</summary>
    public class SendSmsCodeContract
    {
        public SendSmsCodeContract()
        {
        }

        public SendSmsCodeContract(SmsCodeType smsCodeType, string phone)
        {
            this.SmsCodeType = smsCodeType;
            this.Phone = phone;
        }

        public SmsCodeType SmsCodeType { get; set; }
        public string Phone { get; set; }
    }

    /// <summary>Binds a new phone to the sender's account, with the SMS code sent to it.</summary>
    public class ChangePhoneContract
    {
        public ChangePhoneContract()
        {
        }

        public ChangePhoneContract(string phone, string smsCode)
        {
            this.Phone = phone;
            this.SmsCode = smsCode;
        }

        public string Phone { get; set; }
        public string SmsCode { get; set; }
    }

    /// <summary>Tells a user's contacts that the user's phone number changed (information type 24).</summary>
    public class PhoneChangedContract
    {
        public string UserID { get; set; }
        public string NewPhone { get; set; }
    }

    /// <summary>An administrator's change to a user's data.</summary>
    public class ChangeUserInfo4Admin
    {
        public string UserID { get; set; }
        public string UserName { get; set; }
        public string PasswordMD5 { get; set; }
        public string OrgID { get; set; }
        public string Phone { get; set; }
        public string Signature { get; set; }
        public string Position { get; set; }
    }

    /// <summary>An administrator registers a new user in an organisation (query 21, answered by a RegisterResult).</summary>
    public class RegisterUserContract
    {
        public RegisterUserContract()
        {
        }

        public RegisterUserContract(string userID, string name, string orgID, string passwordMD5, string birthday)
        {
            this.UserID = userID;
            this.Name = name;
            this.OrgID = orgID;
            this.PasswordMD5 = passwordMD5;
            this.Birthday = birthday;
        }

        public string UserID { get; set; }
        public string Name { get; set; }
        public string OrgID { get; set; }
        public string PasswordMD5 { get; set; }
        public string Birthday { get; set; }
    }
}
