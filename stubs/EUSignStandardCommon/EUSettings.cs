// Stand-in for the signature library's EUSettings and resource class: the settings persist through Xamarin.Essentials Preferences.
using System.Globalization;
using EUSignStandardCommon.Model;
using Newtonsoft.Json;
using Xamarin.Essentials;

namespace EUSignStandardCommon.Helpers
{
    public static class EUSettings
    {
        const string Prefix = "EUSign.";

        public static KCC CertificationCenter
        {
            get => Read<KCC>(nameof(CertificationCenter));
            set => Store(nameof(CertificationCenter), value);
        }

        public static HardwareKey HardwareKey
        {
            get => Read<HardwareKey>(nameof(HardwareKey));
            set => Store(nameof(HardwareKey), value);
        }

        public static string PrivateKeyName
        {
            get => Preferences.Get(Prefix + nameof(PrivateKeyName), null);
            set => Preferences.Set(Prefix + nameof(PrivateKeyName), value);
        }

        public static bool UseHardwareKey
        {
            get => Preferences.Get(Prefix + nameof(UseHardwareKey), false);
            set => Preferences.Set(Prefix + nameof(UseHardwareKey), value);
        }

        public static bool IsOfflineMode
        {
            get => Preferences.Get(Prefix + nameof(IsOfflineMode), false);
            set => Preferences.Set(Prefix + nameof(IsOfflineMode), value);
        }

        /// <summary>The password is always asked through Acr.UserDialogs here, whatever this says.</summary>
        public static bool UsePopupPage { get; set; }

        static T Read<T>(string key) where T : class
        {
            var json = Preferences.Get(Prefix + key, null);
            return json == null ? null : JsonConvert.DeserializeObject<T>(json);
        }

        static void Store(string key, object value) => Preferences.Set(Prefix + key, value == null ? null : JsonConvert.SerializeObject(value));
    }
}

namespace EUSignStandardCommon.Properties
{
    /// <summary>
    /// Only Culture exists here, so setting it changes no text, whereas a generated resource class
    /// looks its strings up for that culture.
    /// </summary>
    public class Resources
    {
        public static CultureInfo Culture { get; set; }
    }
}
