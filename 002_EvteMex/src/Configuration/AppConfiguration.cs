/*
 * Process-wide settings: shared initial options with admin off and organizations on, plus a Res
 * data folder path built once by the static constructor.
 */
using System;

namespace Configuration
{
    class AppConfiguration
    {
        /// <summary>
        /// 初始化参数
        /// </summary>
        public static TalkBase.InitialOptions Options = new TalkBase.InitialOptions()
        {
            IsAdmin = false,
            OrgEnabled = true
        };



        public static readonly string DataDirectory;

        static AppConfiguration()
        {
            DataDirectory = AppDomain.CurrentDomain.BaseDirectory + "Res" + Utilities.UiResources.PathSeparator;
        }
    }
}
