/*
 * Keeps three reader display settings as strings (font size, text color and background color).
 * Each one is backed by a static cache field and by the application's isolated storage settings,
 * under a key equal to that field's name. A getter reads storage only while its cache is null, and
 * falls back to a fixed default when the key is absent. A setter writes both the cache and
 * storage, so later reads in the same run come from the cache.
 */
using System.IO.IsolatedStorage;
namespace QUAVERIA.Phone.BLLib.Config
{
    public static class Theme
    {
        public static string ReaderTextSize
        {
            get
            {
                // Stored values come back through ToString, so whatever object was saved under the
                // key is read as its text form.
                if (__Setting_ReaderFontSize == null)
                {
                    __Setting_ReaderFontSize = IsolatedStorageSettings.ApplicationSettings.Contains("__Setting_ReaderFontSize") ? IsolatedStorageSettings.ApplicationSettings["__Setting_ReaderFontSize"].ToString() : "24";
                }
                return __Setting_ReaderFontSize;
            }
            set
            {
                __Setting_ReaderFontSize = value;
                IsolatedStorageSettings.ApplicationSettings["__Setting_ReaderFontSize"] = value;
            }
        }
        /// <summary>
        /// Null means not yet read; once the getter fills it, only the setter changes it.
        /// </summary>
        private static string __Setting_ReaderFontSize = null;

        public static string ReaderTextColor
        {
            get
            {
                if (__Setting_ReaderTextColor == null)
                {
                    __Setting_ReaderTextColor = IsolatedStorageSettings.ApplicationSettings.Contains("__Setting_ReaderTextColor") ? IsolatedStorageSettings.ApplicationSettings["__Setting_ReaderTextColor"].ToString() : "FFFFFFFF";//初始为白色
                }
                return __Setting_ReaderTextColor;
            }
            set
            {
                __Setting_ReaderTextColor = value;
                IsolatedStorageSettings.ApplicationSettings["__Setting_ReaderTextColor"] = value;
            }
        }
        private static string __Setting_ReaderTextColor = null;
        public static string ReaderBackgroundColor
        {
            get
            {
                if (__Setting_ReaderBackgroundColor == null)
                {
                    __Setting_ReaderBackgroundColor = IsolatedStorageSettings.ApplicationSettings.Contains("__Setting_ReaderBackgroundColor") ? IsolatedStorageSettings.ApplicationSettings["__Setting_ReaderBackgroundColor"].ToString() : "FF000000";//初始为黑色
                }
                return __Setting_ReaderBackgroundColor;
            }
            set
            {
                __Setting_ReaderBackgroundColor = value;
                IsolatedStorageSettings.ApplicationSettings["__Setting_ReaderBackgroundColor"] = value;
            }
        }
        private static string __Setting_ReaderBackgroundColor = null;
    }
}
