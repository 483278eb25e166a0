// Stand-in for the Windows Phone 7.1 SDK, not the platform: launchers that report what they
// would open, the device's properties and network switch, and IsolatedStorageSettings kept in a
// file of the isolated store.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Text.Json;


namespace Microsoft.Phone.Tasks
{
    public enum MarketplaceContentType { Applications, Music }
    public enum MediaLocationType { None, Install, Data }
    [Flags] public enum MediaPlaybackControls { None = 0, Pause = 1, Stop = 2, Skip = 4, FastForward = 8, Rewind = 16, All = 31 }

    public class WebBrowserTask { public string URL { get; set; } public void Show() { PhoneStandIn.Phone.Leave("web: " + URL); } }
    public class PhoneCallTask { public string PhoneNumber { get; set; } public void Show() { PhoneStandIn.Phone.Leave("call: " + PhoneNumber); } }
    public class MarketplaceReviewTask { public void Show() { PhoneStandIn.Phone.Leave("review: this app"); } }

    public class MarketplaceDetailTask
    {
        public MarketplaceContentType ContentType { get; set; }
        public string ContentIdentifier { get; set; }
        public void Show() { PhoneStandIn.Phone.Leave("marketplace: " + ContentIdentifier); }
    }

    public class MediaPlayerLauncher
    {
        public Uri Media { get; set; }
        public MediaPlaybackControls Controls { get; set; }
        public MediaLocationType Location { get; set; }
        public void Show() { PhoneStandIn.Phone.Leave("video: " + Media); }
    }
}

namespace Microsoft.Phone.Info
{
    public static class DeviceExtendedProperties
    {
        /// <summary>DeviceUniqueId is made once per phone folder; maker and name are fixed.</summary>
        public static object GetValue(string propertyName)
        {
            switch (propertyName)
            {
                case "DeviceUniqueId":
                    // The ID lives in a file under the host user's local application data folder
                    // and is read back on every call, so it stays the same across runs until that
                    // file is deleted, and every app run under that account gets the same one.
                    var file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DeviceUniqueId");
                    if (!File.Exists(file))
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(file));
                        File.WriteAllBytes(file, Guid.NewGuid().ToByteArray().Concat(BitConverter.GetBytes(Environment.TickCount)).ToArray());
                    }
                    return File.ReadAllBytes(file);
                case "DeviceManufacturer": return "StandIn";
                case "DeviceName": return "HeadlessPhone";
            }
            throw new ArgumentOutOfRangeException(propertyName);
        }
    }

    public static class DeviceStatus
    {
        /// <summary>
        /// Counts only the managed heap as measured by the garbage collector, not all the memory
        /// the process holds as the phone reports it.
        /// </summary>
        public static long ApplicationCurrentMemoryUsage { get { return GC.GetTotalMemory(false); } }
        /// <summary>
        /// Gives the process's current working set, not the highest usage reached so far as the
        /// phone does.
        /// </summary>
        public static long ApplicationPeakMemoryUsage { get { return Environment.WorkingSet; } }
    }
}

namespace Microsoft.Phone.Net.NetworkInformation
{
    public static class NetworkInterface
    {
        public static bool GetIsNetworkAvailable() { return PhoneStandIn.Phone.Network; }
    }
}

namespace System.Net
{
    /// <summary>Silverlight's HttpUtility, handing on to .NET's WebUtility.</summary>
    public static class HttpUtility
    {
        public static string UrlEncode(string url) { return WebUtility.UrlEncode(url); }
    }
}

namespace System.IO.IsolatedStorage
{
    /// <summary>Application settings saved on Save() to a file in the isolated store, each value with its type.</summary>
    public sealed class IsolatedStorageSettings
    {
        const string FileName = "__ApplicationSettings";
        static IsolatedStorageSettings application;
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public static IsolatedStorageSettings ApplicationSettings { get { return application ?? (application = new IsolatedStorageSettings()); } }

        /// <summary>Forgets what is in memory, as a new start of the app does.</summary>
        internal static void Reload() { application = null; }

        IsolatedStorageSettings()
        {
            var store = IsolatedStorageFile.GetUserStoreForApplication();
            if (!store.FileExists(FileName)) return;
            using (var reader = new StreamReader(store.OpenFile(FileName, FileMode.Open)))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    var parts = line.Split('\t');
                    values[JsonSerializer.Deserialize<string>(parts[0])] = JsonSerializer.Deserialize(parts[2], Type.GetType(parts[1]));
                }
            }
        }

        public object this[string key]
        {
            get { return values[key]; }
            set { values[key] = value; }
        }

        public bool Contains(string key) { return values.ContainsKey(key); }
        public bool Remove(string key) { return values.Remove(key); }
        public void Clear() { values.Clear(); }

        public void Save()
        {
            var store = IsolatedStorageFile.GetUserStoreForApplication();
            using (var writer = new StreamWriter(store.CreateFile(FileName)))
                foreach (var kv in values.Where(kv => kv.Value != null))
                    writer.WriteLine(JsonSerializer.Serialize(kv.Key) + "\t" + kv.Value.GetType().AssemblyQualifiedName + "\t" + JsonSerializer.Serialize(kv.Value, kv.Value.GetType()));
        }
    }
}

// Namespaces that the parts name in using lines; one platform type each.
namespace System.Windows.Ink { public class Stroke { } }
namespace System.Windows.Media.Animation { public class Storyboard { } }
namespace System.Windows.Documents { public class Run { } }
namespace System.Windows.Resources { public class StreamResourceInfo { } }
