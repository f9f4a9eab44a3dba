/*
 * Belralio settings kept in Xamarin.Essentials Preferences: the server properties as a serialized
 * string and a first-launch flag. The current channel is held in memory only and is not persisted.
 */
using Common.CoreStandard.Helpers;
using Belralio.Model;
using Xamarin.Essentials;

namespace Belralio
{
    public class Settings : Common.CoreStandard.Helpers.Settings
    {
        private const string _propertiesKey = "PROPERTIESKEY";
        private const string _isFirstLaunchKey = "isFirstLaunchKey";

        public static Properties Properties
        {
            get
            {
                var serializedProperties = Preferences.Get(_propertiesKey, string.Empty);

                // Each read deserializes again and returns a separate object; before the first
                // set, Deserialize is given the empty default string.
                return SerializationHelper.Deserialize<Properties>(serializedProperties);
            }
            set
            {
                var serializedProperties = SerializationHelper.Serialize(value);

                Preferences.Set(_propertiesKey, serializedProperties);
            }
        }

        public static bool IsFirstLaunch
        {
            // Reads as true until something stores false.
            get => Preferences.Get(_isFirstLaunchKey, true);
            set => Preferences.Set(_isFirstLaunchKey, value);
        }

        /// <summary>
        /// Reads Properties twice, so the stored string is deserialized twice.
        /// </summary>
        public static bool TrackPages => Properties != null && Properties.TrackPages;

        public static UserChannel CurrentChannel { get; set; }

        public static string CurrentChannelCode => CurrentChannel?.Code;
    }
}
