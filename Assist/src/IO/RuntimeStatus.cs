using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Microsoft.Phone.Shell;

namespace Assist.IO
{
    /// <summary>
    /// 应用切换时保留的运行状态: 放在本次运行的PhoneApplicationService.State中, Save时写入独立存储的文件
    /// </summary>
    public static class RuntimeStatus
    {
        public const string Key_ADLog = "RS_ADLog";
        public const string Key_ArticleLog = "RS_ArticleLog";
        public const string Key_InterfaceUrlRoot = "RS_InterfaceUrlRoot";
        public const string Key_ArticleImageUrlRoot = "RS_ArticleImageUrlRoot";
        public const string Key_UrlParameter = "RS_UrlParameter";
        public const string Key_UID = "RS_UID";
        public const string Key_MagID = "RS_MagID";
        public const string Key_IsBufferMag = "RS_IsBufferMag";
        public const string Key_PageIndex = "RS_PageIndex";
        public const string Key_ReaderBackPageIndex_ = "RS_ReaderBackPageIndex_";
        public const string Key_Query_Arr = "RS_Query_";

        private const string StatusFile = "RuntimeStatus.txt";
        private static PhoneApplicationService LoadedFor;

        /// <summary>
        /// 每次运行第一次使用时从文件读入: 每行为 键, 类型, JSON值
        /// </summary>
        private static IDictionary<string, object> Values
        {
            get
            {
                PhoneApplicationService service = PhoneApplicationService.Current;
                if (LoadedFor != service)
                {
                    LoadedFor = service;
                    string text = File.ReadText(StatusFile) ?? string.Empty;
                    foreach (string line in text.Split('\n').Where(l => l.Length > 0))
                    {
                        string[] parts = line.Split('\t');
                        service.State[parts[0]] = JsonSerializer.Deserialize(parts[2], System.Type.GetType(parts[1]));
                    }
                }
                return service.State;
            }
        }

        public static T Get<T>(string Key, T DefaultValue)
        {
            object value;
            return Values.TryGetValue(Key, out value) && value is T ? (T)value : DefaultValue;
        }

        public static void Set<T>(string Key, T Value)
        {
            Values[Key] = Value;
        }

        public static bool ContainsKey(string Key)
        {
            return Values.ContainsKey(Key);
        }

        public static void Remove(string Key)
        {
            Values.Remove(Key);
        }

        public static void RemoveByStartsWith(string KeyStart)
        {
            foreach (string key in Values.Keys.Where(k => k.StartsWith(KeyStart)).ToList())
                Values.Remove(key);
        }

        public static void ClearAll()
        {
            Values.Clear();
        }

        public static void Save()
        {
            StringWriter sw = new StringWriter();
            foreach (KeyValuePair<string, object> pair in Values.Where(p => p.Value != null))
                sw.Write(pair.Key + "\t" + pair.Value.GetType().AssemblyQualifiedName + "\t" + JsonSerializer.Serialize(pair.Value, pair.Value.GetType()) + "\n");
            File.WriteText(StatusFile, sw.ToString());
        }
    }
}
