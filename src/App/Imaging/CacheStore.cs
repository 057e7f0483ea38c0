/*
 * Keeps typed values by key in one file: Load reads the bytes, decodes them to text and parses the
 * JSON into a dictionary, each getter looks its key up in that fresh copy, and each setter changes
 * the copy and hands it to Save, which encodes it and writes it back. A key passes only when it is
 * non-null and a measure computed from it exceeds a threshold from PackedData. Because values
 * always come back from the JSON parser, getters cast to the parser's types, such as long, JArray
 * and JObject, not to the types the setters stored.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace App.Imaging
{
    /// <summary>
    /// Key–value store kept in a JSON file. Every call reloads the file and every setter rewrites
    /// it whole unless the read failed, so nothing is held between calls.
    /// </summary>
    internal class CacheStore
    {
        public CacheStore()
        {
        }

        private static string GetFilePath()
        {
            var folderPath = SharedHolder59.c1e2335350c6377d02a94d53c8e8c9c13((System.Environment.SpecialFolder)PackedData.ReadInt(8608));
            return SharedHolder65.c1e2335350c6377d02a94d53c8e8c9c13(folderPath, StringTable.GetString(21657));
        }

        /// <summary>
        /// Read and parse errors are caught here. A file that is there but can't be read gives null,
        /// and setters then leave it as it is; a missing or empty file takes the fallback.
        /// </summary>
        private static System.Collections.Generic.Dictionary<object, object> Load()
        {
            try
            {
                byte[] array = SelfHolder017.c1e2335350c6377d02a94d53c8e8c9c13(GetFilePath());
                // An empty file skips parsing and falls through to the fallback dictionary below,
                // just as a missing one does.
                if (array.Length != 0)
                {
                    var value = AmberHolder.cb7165ea8d6e2d44b82f0e32b5e976cf5(YonderHolder.c1e2335350c6377d02a94d53c8e8c9c13(), array);
                    return Newtonsoft.Json.JsonConvert.DeserializeObject<System.Collections.Generic.Dictionary<object, object>>(value);
                }
            }
            catch (Exception ex)
            {
                // The failure is logged with a message from StringTable before the code chooses
                // between null and the fallback.
                GeometryHelper.ca0cd32c81a19afa99cf9a4abb91c3b14(SharedHolder124.c1e2335350c6377d02a94d53c8e8c9c13(StringTable.GetString(21734), InstanceHolder84.cb7165ea8d6e2d44b82f0e32b5e976cf5(ex)));
                // Telling the two cases apart keeps a present but unreadable file from being
                // replaced: null makes every setter skip its change and Save write nothing.
                if (System.IO.File.Exists(GetFilePath()))
                {
                    return null;
                }
            }

            return SelfHolder009.c1e2335350c6377d02a94d53c8e8c9c13();
        }

        private static void Save(System.Collections.Generic.Dictionary<object, object> data)
        {
            try
            {
                // A null dictionary comes only from a failed read of an existing file, so skipping
                // it leaves that file untouched; write errors are swallowed, so callers get no
                // sign that a change was lost.
                if (data != null)
                {
                    var value = SharedHolder50.c1e2335350c6377d02a94d53c8e8c9c13(data, (Newtonsoft.Json.Formatting)PackedData.ReadInt(8612));
                    byte[] bytes = Holder082.cb7165ea8d6e2d44b82f0e32b5e976cf5(YonderHolder.c1e2335350c6377d02a94d53c8e8c9c13(), value);
                    Holder059.c1e2335350c6377d02a94d53c8e8c9c13(GetFilePath(), bytes);
                }
            }
            catch (Exception)
            {
            }
        }

        public static void Remove(string key)
        {
            // Remove, like every setter, saves even when the key is rejected, so in that case the
            // loaded content is written back unchanged.
            var dictionary = Load();
            if (dictionary != null && key != null && Holder047.cb7165ea8d6e2d44b82f0e32b5e976cf5(Holder099.cb7165ea8d6e2d44b82f0e32b5e976cf5(key)) > PackedData.ReadInt(8616))
            {
                var flag = Holder122.cb7165ea8d6e2d44b82f0e32b5e976cf5(dictionary, key);
            }

            Save(dictionary);
        }

        public static bool Contains(string key)
        {
            var dictionary = Load();
            if (key != null && Holder047.cb7165ea8d6e2d44b82f0e32b5e976cf5(Holder099.cb7165ea8d6e2d44b82f0e32b5e976cf5(key)) > PackedData.ReadInt(8620))
            {
                return dictionary != null && SelfHolder007.cb7165ea8d6e2d44b82f0e32b5e976cf5(dictionary, key);
            }

            // The file is loaded before the key is checked, but a rejected key ignores it and
            // returns the stored flag.
            return PackedData.ReadInt(8624) != 0;
        }

        public static string GetString(string key)
        {
            // Getters check the key before loading, so a rejected key costs no file read.
            if (key == null || Holder047.cb7165ea8d6e2d44b82f0e32b5e976cf5(Holder099.cb7165ea8d6e2d44b82f0e32b5e976cf5(key)) <= PackedData.ReadInt(8628))
            {
                return null;
            }

            var dictionary = Load();
            if (dictionary != null && SelfHolder007.cb7165ea8d6e2d44b82f0e32b5e976cf5(dictionary, key))
            {
                return (string)SingletonHolder083.cb7165ea8d6e2d44b82f0e32b5e976cf5(dictionary, key);
            }

            return null;
        }

        public static void SetString(string key, string value)
        {
            var dictionary = Load();
            // SetString also checks the value with the same measure used for keys, so a value that
            // fails it is not stored, though the file is still rewritten.
            if (dictionary != null && key != null && value != null && Holder047.cb7165ea8d6e2d44b82f0e32b5e976cf5(Holder099.cb7165ea8d6e2d44b82f0e32b5e976cf5(key)) > PackedData.ReadInt(8632) && Holder047.cb7165ea8d6e2d44b82f0e32b5e976cf5(Holder099.cb7165ea8d6e2d44b82f0e32b5e976cf5(value)) > PackedData.ReadInt(8636))
            {
                LumenHolder.cb7165ea8d6e2d44b82f0e32b5e976cf5(dictionary, key, value);
            }

            Save(dictionary);
        }

        public static int GetInt(string key)
        {
            if (key == null || Holder047.cb7165ea8d6e2d44b82f0e32b5e976cf5(Holder099.cb7165ea8d6e2d44b82f0e32b5e976cf5(key)) <= PackedData.ReadInt(8640))
            {
                return PackedData.ReadInt(8644);
            }

            var dictionary = Load();
            if (dictionary != null && SelfHolder007.cb7165ea8d6e2d44b82f0e32b5e976cf5(dictionary, key))
            {
                // Json.NET parses whole numbers into an object slot as long, so the boxed value
                // must be unboxed as long before narrowing to int; a non-numeric entry under the
                // key throws InvalidCastException, which nothing here catches.
                return (int)(long)SingletonHolder083.cb7165ea8d6e2d44b82f0e32b5e976cf5(dictionary, key);
            }

            return PackedData.ReadInt(8648);
        }

        public static void SetInt(string key, int value)
        {
            var dictionary = Load();
            if (dictionary != null && key != null && Holder047.cb7165ea8d6e2d44b82f0e32b5e976cf5(Holder099.cb7165ea8d6e2d44b82f0e32b5e976cf5(key)) > PackedData.ReadInt(8652))
            {
                LumenHolder.cb7165ea8d6e2d44b82f0e32b5e976cf5(dictionary, key, (object)value);
            }

            Save(dictionary);
        }

        public static bool GetBool(string key)
        {
            if (key == null || Holder047.cb7165ea8d6e2d44b82f0e32b5e976cf5(Holder099.cb7165ea8d6e2d44b82f0e32b5e976cf5(key)) <= PackedData.ReadInt(8656))
            {
                return PackedData.ReadInt(8660) != 0;
            }

            var dictionary = Load();
            if (dictionary != null && SelfHolder007.cb7165ea8d6e2d44b82f0e32b5e976cf5(dictionary, key))
            {
                // An entry under this key that is not a JSON boolean makes the unboxing throw, and
                // nothing here catches it.
                return (bool)SingletonHolder083.cb7165ea8d6e2d44b82f0e32b5e976cf5(dictionary, key);
            }

            return PackedData.ReadInt(8664) != 0;
        }

        public static void SetBool(string key, bool value)
        {
            var dictionary = Load();
            if (dictionary != null && key != null && Holder047.cb7165ea8d6e2d44b82f0e32b5e976cf5(Holder099.cb7165ea8d6e2d44b82f0e32b5e976cf5(key)) > PackedData.ReadInt(8668))
            {
                LumenHolder.cb7165ea8d6e2d44b82f0e32b5e976cf5(dictionary, key, (object)value);
            }

            Save(dictionary);
        }

        public static System.Collections.ArrayList GetList(string key)
        {
            if (key == null || Holder047.cb7165ea8d6e2d44b82f0e32b5e976cf5(Holder099.cb7165ea8d6e2d44b82f0e32b5e976cf5(key)) <= PackedData.ReadInt(8672))
            {
                return null;
            }

            var dictionary = Load();
            if (dictionary != null && SelfHolder007.cb7165ea8d6e2d44b82f0e32b5e976cf5(dictionary, key))
            {
                // Nested JSON arrays come back as JArray; the cast throws if the key holds another
                // kind of value, while a null entry skips to the null result.
                JArray jarray = (JArray)SingletonHolder083.cb7165ea8d6e2d44b82f0e32b5e976cf5(dictionary, key);
                if (jarray != null)
                {
                    var arrayList = Holder107.c1e2335350c6377d02a94d53c8e8c9c13();
                    System.Collections.Generic.IEnumerator<Newtonsoft.Json.Linq.JToken> enumerator = ThistleHolder.cb7165ea8d6e2d44b82f0e32b5e976cf5(jarray);
                    try
                    {
                        while (SingletonHolder13.cb7165ea8d6e2d44b82f0e32b5e976cf5(enumerator))
                        {
                            // Every element must be a JSON object, turned into its own
                            // Dictionary<object, object>; a list of plain numbers or strings fails
                            // with an InvalidCastException here.
                            var jobject = (Newtonsoft.Json.Linq.JObject)(object)SelfHolder076.cb7165ea8d6e2d44b82f0e32b5e976cf5(enumerator);
                            var dictionary2 = ((Newtonsoft.Json.Linq.JToken)jobject).ToObject<System.Collections.Generic.Dictionary<object, object>>();
                            int num = SelfHolder064.cb7165ea8d6e2d44b82f0e32b5e976cf5(arrayList, dictionary2);
                        }
                    }
                    finally
                    {
                        // The finally block makes the cleanup call on the enumerator even when an
                        // element's cast throws midway.
                        if (enumerator != null)
                        {
                            SingletonHolder094.cb7165ea8d6e2d44b82f0e32b5e976cf5(enumerator);
                        }
                    }

                    return arrayList;
                }
            }

            return null;
        }

        public static void SetList(string key, System.Collections.ArrayList list)
        {
            var dictionary = Load();
            // A null list is rejected along with a bad key, yet the file is still rewritten from
            // the loaded copy.
            if (dictionary != null && key != null && Holder047.cb7165ea8d6e2d44b82f0e32b5e976cf5(Holder099.cb7165ea8d6e2d44b82f0e32b5e976cf5(key)) > PackedData.ReadInt(8676) && list != null)
            {
                LumenHolder.cb7165ea8d6e2d44b82f0e32b5e976cf5(dictionary, key, list);
            }

            Save(dictionary);
        }

        public static System.Collections.Generic.Dictionary<string, string> GetDictionary(string key)
        {
            if (key == null || Holder047.cb7165ea8d6e2d44b82f0e32b5e976cf5(Holder099.cb7165ea8d6e2d44b82f0e32b5e976cf5(key)) <= PackedData.ReadInt(8680))
            {
                return null;
            }

            var dictionary = Load();
            if (dictionary != null && SelfHolder007.cb7165ea8d6e2d44b82f0e32b5e976cf5(dictionary, key))
            {
                return ((Newtonsoft.Json.Linq.JToken)(Newtonsoft.Json.Linq.JObject)SingletonHolder083.cb7165ea8d6e2d44b82f0e32b5e976cf5(dictionary, key)).ToObject<System.Collections.Generic.Dictionary<string, string>>();
            }

            return null;
        }

        public static void SetDictionary(string key, System.Collections.Generic.Dictionary<string, string> values)
        {
            var dictionary = Load();
            // Besides the key, the values dictionary must be non-null and a measure of it must
            // exceed a stored threshold; otherwise no entry is written.
            if (dictionary != null && key != null && Holder047.cb7165ea8d6e2d44b82f0e32b5e976cf5(Holder099.cb7165ea8d6e2d44b82f0e32b5e976cf5(key)) > PackedData.ReadInt(8684) && values != null && SelfHolder111.cb7165ea8d6e2d44b82f0e32b5e976cf5(values) > PackedData.ReadInt(8688))
            {
                LumenHolder.cb7165ea8d6e2d44b82f0e32b5e976cf5(dictionary, key, values);
            }

            Save(dictionary);
        }

        public static System.DateTime GetDate(string key)
        {
            if (key == null || Holder047.cb7165ea8d6e2d44b82f0e32b5e976cf5(Holder099.cb7165ea8d6e2d44b82f0e32b5e976cf5(key)) <= PackedData.ReadInt(8692))
            {
                // Rejected keys and missing entries both return the result of the same call GetAge
                // uses for its current time.
                return SelfHolder002.c1e2335350c6377d02a94d53c8e8c9c13();
            }

            var dictionary = Load();
            if (dictionary != null && SelfHolder007.cb7165ea8d6e2d44b82f0e32b5e976cf5(dictionary, key))
            {
                // The entry is read back as a long, matching the number SetDate stores; it becomes
                // a DateTime from ticks and then passes through one more conversion before being
                // returned.
                long dateData = (long)SingletonHolder083.cb7165ea8d6e2d44b82f0e32b5e976cf5(dictionary, key);
                var result = new System.DateTime(dateData);
                return SingletonHolder1052.c1e2335350c6377d02a94d53c8e8c9c13(ref result);
            }

            return SelfHolder002.c1e2335350c6377d02a94d53c8e8c9c13();
        }

        public static void SetDate(string key, System.DateTime date)
        {
            var dictionary = Load();
            if (dictionary != null && key != null && Holder047.cb7165ea8d6e2d44b82f0e32b5e976cf5(Holder099.cb7165ea8d6e2d44b82f0e32b5e976cf5(key)) > PackedData.ReadInt(8696))
            {
                var dictionary2 = dictionary;
                string entryKey = key;
                // The date goes through two conversions before it is boxed into the dictionary,
                // and GetDate relies on it coming back from JSON as an integer.
                System.DateTime dateTime = Holder112.c1e2335350c6377d02a94d53c8e8c9c13(ref date);
                LumenHolder.cb7165ea8d6e2d44b82f0e32b5e976cf5(dictionary2, entryKey, (object)SingletonHolder06.c1e2335350c6377d02a94d53c8e8c9c13(ref dateTime));
            }

            Save(dictionary);
        }
    }
}
