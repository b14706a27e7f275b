using System;
using System.IO;
using Newtonsoft.Json;

namespace EvteMex.Flat.Linux
{
    /// <summary>
    /// The local settings: the last login, remember-password and auto-login, and how the program
    /// behaves. They are kept as JSON in the settings directory and read back on the next start.
    /// </summary>
    public class SystemSettings
    {
        public static readonly string SystemSettingsDir = AppDomain.CurrentDomain.BaseDirectory + "SystemSettings" + Path.DirectorySeparatorChar;
        private static readonly string SettingsFilePath = SystemSettingsDir + "SystemSettings.json";

        /// <summary>The build date the settings window shows as the version time.</summary>
        public static readonly string UpdateVersionTime = File.GetLastWriteTime(typeof(SystemSettings).Assembly.Location).ToString("yyyy-MM-dd");

        /// <summary>Where the logged-in user's images, voice messages and files go; set by CreatePersonDirectory.</summary>
        public static string PersonalImageStoragePath { get; private set; }
        public static string PersonalAudioStoragePath { get; private set; }
        public static string PersonalFileStoragePath { get; private set; }

        private static SystemSettings singleton;
        private static readonly object locker = new object();

        public static SystemSettings Singleton
        {
            get
            {
                lock (locker)
                {
                    if (singleton == null)
                    {
                        singleton = Load();
                    }
                    return singleton;
                }
            }
        }

        public string LastLoginUserID { get; set; }
        public string LastLoginPwdMD5 { get; set; }
        public bool RememberPwd { get; set; }
        public bool AutoLogin { get; set; }
        public bool ExitWhenCloseMainForm { get; set; }
        public bool PlayAudio4Message { get; set; } = true;

        private static SystemSettings Load()
        {
            if (!File.Exists(SettingsFilePath))
            {
                return new SystemSettings();
            }
            return JsonConvert.DeserializeObject<SystemSettings>(File.ReadAllText(SettingsFilePath)) ?? new SystemSettings();
        }

        public void Save()
        {
            Directory.CreateDirectory(SystemSettingsDir);
            File.WriteAllText(SettingsFilePath, JsonConvert.SerializeObject(this, Formatting.Indented));
        }

        /// <summary>Creates the user's own folders under the settings directory and points the storage paths at them.</summary>
        public void CreatePersonDirectory(string userID)
        {
            string root = SystemSettingsDir + userID + Path.DirectorySeparatorChar;
            PersonalImageStoragePath = root + "Image" + Path.DirectorySeparatorChar;
            PersonalAudioStoragePath = root + "Audio" + Path.DirectorySeparatorChar;
            PersonalFileStoragePath = root + "File" + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(PersonalImageStoragePath);
            Directory.CreateDirectory(PersonalAudioStoragePath);
            Directory.CreateDirectory(PersonalFileStoragePath);
        }
    }
}
