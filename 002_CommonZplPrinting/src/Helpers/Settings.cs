/*
 * Holds app-wide printing settings as static members. Values backed by Xamarin.Essentials
 * Preferences, such as label text, addresses and the print mode flags, persist between runs. The
 * limits, the active Bluetooth device, its open connection and the two dictionaries live in memory
 * only. ZplPrint reads and writes the device and connection here so that one Bluetooth connection
 * is reused across prints.
 */
using System.Collections.Generic;
using Common.CoreStandard.Helpers;
using LinkOS.Plugin.Abstractions;
using Plugin.Bluetooth.Abstractions;
using Xamarin.Essentials;

namespace Common.ZplPrinting.Helpers
{
    public class Settings : CoreStandard.Helpers.Settings
    {
        /// <summary>
        /// These constants are the Preferences keys, so renaming one leaves values already saved
        /// under the old key unreachable.
        /// </summary>
        private const string _labelZplKey = "LabelZPL";
        private const string _ipAddress = "IP-address";
        /// <summary>
        /// This backing field is not persisted, so the cached device is gone after a restart.
        /// </summary>
        private static IBluetoothDevice _activeBlueToothDevice;
        private const string _customPrintType = "_customPrintType";
        private const string _printAddress = "_printAddress";
        private const string _printType = "_printType";
        private const string _packagePrint = "_packagePrint";

        public static string LabelZpl
        {
            // This returns null until a label has been saved.
            get => Preferences.Get(_labelZplKey, null);
            set => Preferences.Set(_labelZplKey, value);
        }

        public static string IpAddress
        {
            get => Preferences.Get(_ipAddress, null);
            set => Preferences.Set(_ipAddress, value);
        }

        /// <summary>
        /// This value is held in memory only, starts at 1 and is stored without any range check.
        /// </summary>
        private static int _maxStream = 1;
        public static int MaxStream
        {
            get => _maxStream;
            set => _maxStream = value;
        }

        private static int _maxNumber = 1;
        public static int MaxNumber
        {
            get => _maxNumber;
            set => _maxNumber = value;
        }

        public static IBluetoothDevice ActiveBlueToothDevice
        {
            get => _activeBlueToothDevice;
            set => _activeBlueToothDevice = value;
        }
        /// <summary>
        /// This is the cached open connection that GetActiveBlueToothDevice and PrintBluetooth
        /// reuse instead of building a new one.
        /// </summary>
        public static IConnection BtConnection { get; set; }

        /// <summary>
        /// This is a public mutable static field shared by every caller; it starts empty and is not
        /// persisted.
        /// </summary>
        public static Dictionary<string, string> TypeList = new Dictionary<string, string>();

        public static Dictionary<string, Dictionary<string, string>>  ReasonList = new Dictionary<string, Dictionary<string, string>>();

        public static bool CustomPrintType
        {
            get => Preferences.Get(_customPrintType, false);
            set => Preferences.Set(_customPrintType, value);
        }

        public static string PrintAddress
        {
            // This fixed default applies when nothing is saved, and GetActiveBlueToothDevice also
            // falls back to it when a device reports a blank address.
            get => Preferences.Get(_printAddress, "BT:00:00:00:00:00");
            set => Preferences.Set(_printAddress, value);
        }

        public static string PrintType
        {
            // CheckPrinterLanguage compares this value exactly with "BT" to choose between
            // querying the printer and sending the fixed ZPL setup.
            get => Preferences.Get(_printType, "BT");
            set => Preferences.Set(_printType, value);
        }

        public static bool PackagePrint
        {
            get => Preferences.Get(_packagePrint, false);
            set => Preferences.Set(_packagePrint, value);
        }
    }
}
