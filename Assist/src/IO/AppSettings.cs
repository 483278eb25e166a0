using System.IO.IsolatedStorage;

namespace Assist.IO
{
    /// <summary>
    /// 应用设置, 保存在IsolatedStorageSettings.ApplicationSettings
    /// </summary>
    public static class AppSettings
    {
        public const string Key_MagReadLog = "Key_MagReadLog";
        public const string Key_MagCollect = "Key_MagCollect";
        public const string Key_MagReadLogListCount = "Key_MagReadLogListCount";
        public const string Key_CleanBufferFile = "Key_CleanBufferFile";

        private static IsolatedStorageSettings Settings
        {
            get { return IsolatedStorageSettings.ApplicationSettings; }
        }

        /// <summary>
        /// 键不存在或值为其他类型时返回默认值
        /// </summary>
        public static T Get<T>(string Key, T DefaultValue)
        {
            if (Settings.Contains(Key) && Settings[Key] is T)
                return (T)Settings[Key];
            return DefaultValue;
        }

        public static void Set<T>(string Key, T Value)
        {
            Settings[Key] = Value;
        }

        public static bool ContainsKey(string Key)
        {
            return Settings.Contains(Key);
        }

        public static void Save()
        {
            Settings.Save();
        }
    }
}
