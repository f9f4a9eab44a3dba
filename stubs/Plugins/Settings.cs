// Stand-in for Plugin.Settings: string values kept in Plugin.Settings.json under the app's data folder.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
        string GetValueOrDefault(string key, string defaultValue);
        bool AddOrUpdateValue(string key, string value);
    }
}

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        public static ISettings Current { get; } = new SettingsFile();

        class SettingsFile : ISettings
        {
            static string FilePath => AppData.PathOf("Plugin.Settings.json");

            Dictionary<string, string> read() => File.Exists(FilePath)
                ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(FilePath))
                : new Dictionary<string, string>();

            public string GetValueOrDefault(string key, string defaultValue)
            {
                lock (this)
                    return read().TryGetValue(key, out var value) ? value : defaultValue;
            }

            public bool AddOrUpdateValue(string key, string value)
            {
                lock (this)
                {
                    var values = read();
                    values[key] = value;
                    File.WriteAllText(FilePath, JsonConvert.SerializeObject(values, Formatting.Indented));
                    return true;
                }
            }
        }
    }
}
