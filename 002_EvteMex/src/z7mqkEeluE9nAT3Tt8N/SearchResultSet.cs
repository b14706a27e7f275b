using CPF;
using Contacts;

namespace z7mqkEeluE9nAT3Tt8N
{
    /// <summary>
    /// The users and groups that the main window's search found, shown by the user list.
    /// </summary>
    internal class SearchResultSet : CpfObject
    {
        public Collection<MemberItem> SearchUserList { get { return GetValue<Collection<MemberItem>>(); } set { SetValue(value); } }
    }
}
