namespace TalkBase
{
    /// <summary>A user's presence, as the contact lists show it.</summary>
    public enum UserStatus
    {
        Online = 0,
        Leave,
        Busy,
        NotDisturb,
        Hide,
        QMe,
        Interview,
        Locked,
        OffLine,
    }

    /// <summary>The state of an account: normal, activated, or disabled by an administrator.</summary>
    public enum UserState
    {
        Normal = 0,
        Activated,
        Inactive,
        IsHidden,
    }

    /// <summary>What kind of contact a unit is.</summary>
    public enum UnitType
    {
        User = 0,
        Group,
        Organization,
        /// <summary>A group kind whose comment changes the contact views pass over.</summary>
        ResearchGroup,
    }

    public enum GroupType
    {
        Normal = 0,
    }

    public enum CommunicateMediaType
    {
        Audio = 0,
        Video,
        VideoSound,
        Desktop,
        RemoteHelp,
    }

    public enum CommunicateType
    {
        Request = 0,
        Agree,
        Reject,
        Hungup,
        Busy,
        IgnoreOnceBusy,
    }

    /// <summary>What happened to a group, as its members are told; Invite and Kick are about the current user, the Member ones about another member.</summary>
    public enum GroupChangedType
    {
        Create = 0,
        Dissolve,
        MemberAdd,
        Invite,
        MemberInvite,
        Kick,
        MemberKick,
        MemberQuit,
        MemberRemove,
        /// <summary>The group's name or announcement changed.</summary>
        ChangeName,
        /// <summary>The group's owner or an administrator was set.</summary>
        SetChairman,
        SetMajor,
        /// <summary>A request to join the group was refused, or rejected by the operator.</summary>
        GroupMemberAddedRefused,
        GroupMemberAddedReject,
        /// <summary>The group was dissolved by an administrator rather than by its creator.</summary>
        DissolveByAdministrator,
    }

    public enum ChatRecordTimeScope
    {
        All = 0,
        Today,
        Week,
        Month,
    }

    public enum SmsCodeType
    {
        Register = 0,
        RESET_PASSWORD,
        ChangePhone,
    }

    /// <summary>The state of a friend or group request: N new (unhandled), Y agreed, R refused.</summary>
    public enum RequsetType
    {
        N = 0,
        Y,
        R,
    }

    public enum NotifyType
    {
        User = 0,
        Group,
    }

    public enum AddFriendResult
    {
        Success = 0,
        FriendNotExist,
        AlreadyFriend,
    }

    public enum CreateGroupResult
    {
        Success = 0,
        GroupExisted,
    }

    public enum JoinGroupResult
    {
        Success = 0,
        GroupNotExist,
        AlreadyMember,
    }

    public enum ChangePasswordResult
    {
        Succeed = 0,
        OldPasswordWrong,
        UserNotExist,
    }

    public enum ChangePhoneResult
    {
        Succeed = 0,
        CodeInvalid,
        PhoneExisted,
    }

    public enum RegisterResult
    {
        Succeed = 0,
        Existed,
        PhoneExisted,
        Error,
    }

    /// <summary>The results a password reset reports, by name.</summary>
    public enum ResetPasswordResult
    {
        Success = 0,
        CodeInvalid,
        CodeOverTime,
        NotExist,
        Error,
    }
}
