// Stand-in for Xamarin.Essentials Preferences: values kept as text in a JSON file under the app's data folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;

namespace Xamarin.Essentials
{
    /// <summary>The file is preferences.json in the data folder: one JSON object of key to text ("True", "42", ...).</summary>
    public static class Preferences
    {
        static readonly object sync = new object();
        static string loadedPath;
        static Dictionary<string, string> values;

        public static string Get(string key, string defaultValue) => Read(key, defaultValue);
        public static bool Get(string key, bool defaultValue) => Read(key, defaultValue);
        public static int Get(string key, int defaultValue) => Read(key, defaultValue);

        public static void Set(string key, string value) => Write(key, value);
        public static void Set(string key, bool value) => Write(key, value);
        public static void Set(string key, int value) => Write(key, value);

        static T Read<T>(string key, T defaultValue)
        {
            lock (sync)
                return Load().TryGetValue(key, out var text) ? (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture) : defaultValue;
        }

        static void Write(string key, object value)
        {
            lock (sync)
            {
                var all = Load();
                if (value == null) all.Remove(key);
                else all[key] = Convert.ToString(value, CultureInfo.InvariantCulture);
                File.WriteAllText(loadedPath, JsonConvert.SerializeObject(all, Formatting.Indented));
            }
        }

        // Read again whenever the data folder changes (HOME is set per app).
        static Dictionary<string, string> Load()
        {
            var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.Create), "preferences.json");
            if (path != loadedPath)
            {
                values = File.Exists(path) ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path)) : new Dictionary<string, string>();
                loadedPath = path;
            }
            return values;
        }
    }
}
