using TalkBase;

namespace ContactEvents
{
    /// <summary>
    /// A window told of changes to the current user and to friends' states.
    /// </summary>
    internal interface IContactEventSink<TUser>
    {
        void MyInfoChanged(TUser myself);

        void MyselfOffline();

        void FriendStateChanged(string friendID, UserStatus status);

        void FriendInfoChanged(TUser user);

        void UnitCommentNameChanged(IUnit unit);
    }
}
