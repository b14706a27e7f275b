using System;
using System.IO;
using ESFramework.Boost.DynamicGroup.Passive;
using ESFramework.Boost.NetworkDisk.Passive;
using ESPlus.Application.CustomizeInfo;
using ESPlus.Rapid;
using EvteMex.Flat.Linux;

namespace EvteMex
{
    internal static class Program
    {
        /// <summary>
        /// Sets CPF up, creates the settings directory, the Rapid passive engine and the handlers
        /// the login window takes (the engine also goes to the account queries' ApiClient), shows
        /// the login window and turns CPF's loop until the program ends.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            CPF.Platform.Application.Initialize();
            Directory.CreateDirectory(SystemSettings.SystemSettingsDir);
            Assets.AvatarCache.Initialize();
            IRapidPassiveEngine engine = RapidEngineFactory.CreatePassiveEngine();
            // The business handler and the chat core's handler, each taking the types it accepts.
            ICustomizeHandler customizeHandler = new CombinedCustomizeHandler(new CustomizeHandling.CustomizeHandler(), Client2.AppServices.GetChatContext().GetOrgTreeLoader());
            NDiskPassiveHandler nDiskPassiveHandler = new NDiskPassiveHandler();
            DynamicGroupOutter dynamicGroupOutter = new DynamicGroupOutter();
            Client2.AppServices.Initialize(engine, customizeHandler, nDiskPassiveHandler, dynamicGroupOutter);
            // The business queries (SMS codes, phone, the admin's changes to users) go out on the same engine.
            AccountServices.ApiClient.GetInstance().SetEngine(engine);
            Login.LoginWindow loginWindow = new Login.LoginWindow(customizeHandler, nDiskPassiveHandler, dynamicGroupOutter);
            loginWindow.Show();
            CPF.Platform.Application.Run();
        }
    }
}
