namespace FriendsUi
{
    /// <summary>
    /// The friend catalogs the friend list treats apart: the default one, which takes every
    /// friend with no catalog, and the black list, which the list never shows.
    /// </summary>
    internal static class FriendCatalogControl
    {
        public static string DefaultCatalog { get { return "默认分组"; } }

        public static string BlackListCatalog { get { return "黑名单"; } }
    }
}
