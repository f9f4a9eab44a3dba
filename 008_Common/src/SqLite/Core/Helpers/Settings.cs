/*
 * Reads and writes one string value in the platform's persistent app settings under a fixed key.
 */
using Plugin.Settings;
using Plugin.Settings.Abstractions;

namespace SqLite.Core.Helpers
{
    public static class Settings
    {
        #region Setting Constants

        private const string SettingsKey = "settings_key";

        private static readonly string SettingsDefault = string.Empty;

        #endregion

        private static ISettings AppSettings => CrossSettings.Current;

        public static string GeneralSettings
        {
            // Gives an empty string until a value has been stored.
            get => AppSettings.GetValueOrDefault(SettingsKey, SettingsDefault);
            set => AppSettings.AddOrUpdateValue(SettingsKey, value);
        }
    }
}
