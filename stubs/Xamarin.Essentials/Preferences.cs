// Stands in for Xamarin.Essentials.Preferences: values kept in a JSON file in the data folder.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        private static readonly object locker = new object();

        public static bool ContainsKey(string key)
        {
            lock (locker)
            {
                return Load().ContainsKey(key);
            }
        }

        /// <summary>
        /// Values are all kept as strings, so a key set by the string overload to text like "True"
        /// reads back here as a bool; the real class keeps each value typed in the platform's
        /// store.
        /// </summary>
        public static bool Get(string key, bool defaultValue)
        {
            string value = Read(key);
            bool result;
            return value != null && bool.TryParse(value, out result) ? result : defaultValue;
        }

        public static string Get(string key, string defaultValue)
        {
            return Read(key) ?? defaultValue;
        }

        public static void Set(string key, bool value)
        {
            Write(key, value.ToString(CultureInfo.InvariantCulture));
        }

        public static void Set(string key, string value)
        {
            Write(key, value);
        }

        private static string FilePath
        {
            get { return Path.Combine(FileSystem.Folder("shared_prefs"), "preferences.json"); }
        }

        private static Dictionary<string, string> Load()
        {
            string path = FilePath;
            if (!File.Exists(path))
            {
                return new Dictionary<string, string>();
            }
            return JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) ?? new Dictionary<string, string>();
        }

        private static string Read(string key)
        {
            lock (locker)
            {
                string value;
                return Load().TryGetValue(key, out value) ? value : null;
            }
        }

        private static void Write(string key, string value)
        {
            lock (locker)
            {
                Dictionary<string, string> values = Load();
                if (value == null)
                {
                    values.Remove(key);
                }
                else
                {
                    values[key] = value;
                }
                File.WriteAllText(FilePath, JsonSerializer.Serialize(values));
            }
        }
    }
}
