/*
 * Keeps app settings as static properties, most of them read and written straight through
 * Xamarin.Essentials Preferences under string keys, so their values persist between launches. The
 * JSON-backed lists (minimized menu, downloaded icon paths, barcode prefixes) are deserialized
 * with Newtonsoft.Json on first read and then held in static fields, so later reads return the
 * same instance. A few members (IsDisableOpenProcess, the Bluetooth device and connection) live
 * only in memory and reset when the process restarts. Two enums, for scroll direction and edit
 * mode, are nested here as well.
 */
using System.Collections.Generic;
using Common.CoreStandard.Tools;
using Newtonsoft.Json;
using Plugin.Bluetooth.Abstractions;
using Plugin.Media.Abstractions;
using WmsStandard.Model;
using Xamarin.Essentials;

namespace WmsStandard.Helpers
{
    /// <summary>
    /// This is the Settings static class that can be used in your Core solution or in any
    /// of your client applications. All settings are laid out the same exact way with getters
    /// and setters. 
    /// </summary>
    public static class Settings
    {
        private const string SettingsKey = "settings_key";
        private const string _automaticallyOfflineMode = "AUTOMATICALLYOFFLINEMODE";
        /// <summary>
        /// These two constants serve both as the Preferences keys and as the defaults
        /// LastProcessType and LastProcessName return when nothing is stored, so editing one
        /// changes the stored key and its default together.
        /// </summary>
        private const string _lastProcessType = "SP1";
        private const string _lastProcessName = "Отгрузка";

        private static readonly string SettingsDefault = string.Empty;

        public static string MediaType => "IMAGE";

        public static bool AutomaticallyOfflineMode
        {
            get => Preferences.Get(_automaticallyOfflineMode, false);
            set => Preferences.Set(_automaticallyOfflineMode, value);
        }

        /// <summary>
        /// Not persisted: an ordinary static property that starts false on each launch.
        /// </summary>
        public static bool IsDisableOpenProcess { get; set; }

        #region setting

        const string _labelZplKey = "LabelZPL";
        const string _ipAddress = "IP-address";
        /// <summary>
        /// Held only in memory, unlike the Preferences-backed settings, and null until a device is
        /// assigned.
        /// </summary>
        private static IBluetoothDevice _activeBlueToothDevice;

        public static string LastProcessType
        {
            get => Preferences.Get(_lastProcessType, _lastProcessType);
            set => Preferences.Set(_lastProcessType, value);
        }

        public static string LastProcessName
        {
            get => Preferences.Get(_lastProcessName, _lastProcessName);
            set => Preferences.Set(_lastProcessName, value);
        }
        
        public static string GeneralSettings
        {
            get => Preferences.Get(SettingsKey, SettingsDefault);
            set => Preferences.Set(SettingsKey, value);
        }

        /// <summary>
        /// Standard property to save ZPL on the device
        /// </summary>
        public static string LabelZpl
        {
            get => Preferences.Get(_labelZplKey, null);
            set => Preferences.Set(_labelZplKey, value);
        }

        /// <summary>
        /// IpAddress of iot printer
        /// </summary>
        public static string IpAddress
        {
            get => Preferences.Get(_ipAddress, null);
            set => Preferences.Set(_ipAddress, value);
        }

        /// <summary>
        /// Active Bluetooth Device object.
        /// </summary>
        public static IBluetoothDevice ActiveBlueToothDevice
        {
            get => _activeBlueToothDevice;
            set => _activeBlueToothDevice = value;
        }

        /// <summary>
        /// Also kept only in memory, so it is null again after a restart.
        /// </summary>
        public static LinkOS.Plugin.Abstractions.IConnection BtConnection { get; set; }

        private static string _customPrintType = "_customPrintType";

        public static bool CustomPrintType
        {
            get => Preferences.Get(_customPrintType, false);
            set => Preferences.Set(_customPrintType, value);
        }
        private static string _photoSize = "photoSize";

        public static PhotoSize PhotoSize
        {
            // Stored as the enum's integer value, with PhotoSize.Full as the default; renumbering
            // the enum would make saved values read back as different sizes.
            get => (PhotoSize) Preferences.Get(_photoSize,(int)PhotoSize.Full);
            set => Preferences.Set(_photoSize, (int)value);
        }

        private static List<string> _minimizedMenuList;

        public static List<string> MinimizedMenu
        {
            get
            {
                var jsonString = Preferences.Get("MinimizedMenu", null);
                // Preferences is read on every get, but once the list is cached the stored text is
                // ignored and the cached instance is returned; editing the returned list in place
                // saves nothing until it is assigned back through the setter.
                return _minimizedMenuList ?? (_minimizedMenuList = 
                    string.IsNullOrWhiteSpace(jsonString) 
                        ? new List<string>() 
                        : JsonConvert.DeserializeObject<List<string>>(jsonString));
            }
            set
            {
                _minimizedMenuList = value;
                Preferences.Set("MinimizedMenu", JsonConvert.SerializeObject(value));
            }
        }

        private static ObservableCollectionFast<string> _downloadedIconPaths;

        public static ObservableCollectionFast<string> DownloadedIconPaths
        {
            get
            {
                if (_downloadedIconPaths == null)
                {
                    var jsonString = Preferences.Get("DownloadedIconPaths", null);
                   
                    _downloadedIconPaths = 
                        string.IsNullOrWhiteSpace(jsonString) 
                            ? new ObservableCollectionFast<string>() 
                            : JsonConvert.DeserializeObject<ObservableCollectionFast<string>>(jsonString);

                    // Attached only when the collection is first loaded, so each add, remove or
                    // clear reassigns the same instance through the private setter, which
                    // reserializes the whole collection to Preferences.
                    _downloadedIconPaths.CollectionChanged += (sender, args) =>
                    {
                        DownloadedIconPaths = _downloadedIconPaths;
                    };
                }

                return _downloadedIconPaths;
            }

            private set
            {
                _downloadedIconPaths = value;
                Preferences.Set("DownloadedIconPaths", JsonConvert.SerializeObject(value));
            }
        }

        private const string _printAddress = "_printAddress";
        private const string _printType = "_printType";

        public static string PrintAddress
        {
            // Returned when no print address has been saved.
            get => Preferences.Get(_printAddress, "BT:00:00:00:00:00");
            set => Preferences.Set(_printAddress, value);
        }

        public static string PrintType
        {
            get => Preferences.Get(_printType, "SR");
            set => Preferences.Set(_printType, value);
        }

        private static List<BarcodePrefix> _barcodePrefixes;

        public static List<BarcodePrefix> BarcodePrefixes
        {
            get
            {
                var jsonString = Preferences.Get("BarcodePrefixes", null);
                // Same lazy cache as MinimizedMenu: after the first read, callers share one list,
                // and in-place edits persist only when the list is assigned back.
                return _barcodePrefixes ?? (_barcodePrefixes =
                    string.IsNullOrWhiteSpace(jsonString)
                        ? new List<BarcodePrefix>()
                        : JsonConvert.DeserializeObject<List<BarcodePrefix>>(jsonString));
            }
            set
            {
                _barcodePrefixes = value;
                Preferences.Set("BarcodePrefixes", JsonConvert.SerializeObject(value));
            }
        }

        public enum DirectionScroll : int
        {
            Start,
            Finish
        }

        /// <summary>
        /// Several names alias others (ReadOnly and CurrentPositionOnly equal View, Open and
        /// Standart equal Edit), so the values are Add 0, Edit 1, Delete 2, View 3, MultiEdit 4,
        /// and aliased names cannot be told apart at runtime.
        /// </summary>
        public enum EditMode : int
        {
            Add,
            Edit,
            Delete,
            View,
            MultiEdit,
            ReadOnly = View,
            Open = Edit,
            Standart = Edit,
            CurrentPositionOnly = View
        }

        #endregion
    }
}
