using ESFramework.Boost.DynamicGroup.Passive;
using ESFramework.Boost.NetworkDisk.Passive;
using ESPlus.Application.CustomizeInfo;
using ESPlus.Rapid;

namespace Client2
{
    /// <summary>
    /// What the program's start creates once and every window uses: the Rapid passive engine
    /// and the handlers given to it.
    /// </summary>
    internal static partial class AppServices
    {
        private static IRapidPassiveEngine engine;
        private static ICustomizeHandler customizeHandler;
        private static NDiskPassiveHandler nDiskPassiveHandler;
        private static DynamicGroupOutter dynamicGroupOutter;

        /// <summary>Whether the organisation features are on; set from the options the server sends at login.</summary>
        public static bool OrgEnabled { get; set; }

        /// <summary>Whether a chat may be opened with a user who is no friend.</summary>
        public static bool IgnoreFriendship { get; set; }

        /// <summary>Whether the group window offers to add members.</summary>
        public static bool AllowAddGroupMember { get; set; } = true;

        public static void Initialize(IRapidPassiveEngine rapidPassiveEngine, ICustomizeHandler handler, NDiskPassiveHandler nDiskHandler, DynamicGroupOutter groupOutter)
        {
            engine = rapidPassiveEngine;
            customizeHandler = handler;
            nDiskPassiveHandler = nDiskHandler;
            dynamicGroupOutter = groupOutter;
        }

        public static IRapidPassiveEngine GetRapidPassiveEngine()
        {
            return engine;
        }

        public static ICustomizeHandler GetCustomizeHandler()
        {
            return customizeHandler;
        }

        public static NDiskPassiveHandler GetNDiskPassiveHandler()
        {
            return nDiskPassiveHandler;
        }

        public static DynamicGroupOutter GetDynamicGroupOutter()
        {
            return dynamicGroupOutter;
        }
    }
}
