using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Collage
{
    /// <summary>
    /// Key-value settings kept in a JSON file. Every call reads the file again and every setter
    /// rewrites it whole. A missing or unreadable file, or an empty key, gives the defaults.
    /// </summary>
    public static class PreferenceStore
    {
        internal static string GetFilePath()
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "FigrCollage");
            return Path.Combine(folder, "preferences.json");
        }

        private static bool IsValidKey(string key)
        {
            return key != null && key.Trim().Length > 0;
        }

        private static Dictionary<object, object> Load()
        {
            try
            {
                string path = GetFilePath();
                if (File.Exists(path))
                {
                    // Whole numbers come back as long, arrays as JArray and objects as JObject.
                    Dictionary<object, object> result = JsonConvert.DeserializeObject<Dictionary<object, object>>(Encoding.UTF8.GetString(File.ReadAllBytes(path)));
                    if (result != null)
                    {
                        return result;
                    }
                }
            }
            catch (Exception ex)
            {
                AppUtilities.DebugError("Exception in PreferenceStore.Load:" + ex.ToString());
            }
            return new Dictionary<object, object>();
        }

        private static void Save(Dictionary<object, object> data)
        {
            try
            {
                string path = GetFilePath();
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllBytes(path, Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(data, Formatting.Indented)));
            }
            catch (Exception)
            {
            }
        }

        private static void Put(string key, object value)
        {
            Dictionary<object, object> dictionary = Load();
            if (IsValidKey(key) && value != null)
            {
                dictionary[key] = value;
            }
            Save(dictionary);
        }

        private static object Get(string key)
        {
            if (!IsValidKey(key))
            {
                return null;
            }
            object value;
            Load().TryGetValue(key, out value);
            return value;
        }

        public static void Remove(string key)
        {
            Dictionary<object, object> dictionary = Load();
            if (IsValidKey(key))
            {
                dictionary.Remove(key);
            }
            Save(dictionary);
        }

        public static bool containsKey(string key)
        {
            return Get(key) != null;
        }

        public static int GetInt(string key)
        {
            object value = Get(key);
            return value == null ? 0 : (int)(long)value;
        }

        public static bool GetBool(string key)
        {
            object value = Get(key);
            return value != null && (bool)value;
        }

        public static void SetBool(string key, bool value)
        {
            Put(key, value);
        }

        /// <summary>
        /// Each element comes back as its own Dictionary&lt;object, object&gt;.
        /// </summary>
        public static ArrayList GetArrayList(string key)
        {
            JArray jarray = Get(key) as JArray;
            if (jarray == null)
            {
                return null;
            }
            ArrayList arrayList = new ArrayList();
            foreach (JToken token in jarray)
            {
                arrayList.Add(token.ToObject<Dictionary<object, object>>());
            }
            return arrayList;
        }

        public static void SetArrayList(string key, ArrayList value)
        {
            Put(key, value);
        }

        public static Dictionary<string, string> getValueMap(string key)
        {
            JObject jobject = Get(key) as JObject;
            return jobject == null ? null : jobject.ToObject<Dictionary<string, string>>();
        }

        public static void putInMap(string key, Dictionary<string, string> map)
        {
            Put(key, map);
        }

        /// <summary>
        /// Stored as UTC ticks; getValueDateTime gives it back in local time.
        /// </summary>
        public static void putValue(string key, DateTime value)
        {
            Put(key, value.ToUniversalTime().Ticks);
        }

        public static DateTime getValueDateTime(string key)
        {
            object value = Get(key);
            return value == null ? DateTime.MinValue : new DateTime((long)value, DateTimeKind.Utc).ToLocalTime();
        }
    }
}
