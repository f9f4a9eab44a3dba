namespace WmsStandard.ViewModel
{
    using Common.CoreStandard.Helpers;
    using Common.CoreStandard.Interfaces;
    using Common.CoreStandard.ViewModel;
    using Plugin.Media.Abstractions;
    using System.Collections.Generic;
    using System.Linq;
    using Xamarin.Forms;
    using Resources;

    /// <summary>
    /// Класс моделирования страницы настроек.
    /// </summary>
    public class SettingsViewModel : BaseViewModel
    {
        #region Fields

        private string _versionName;
        private bool _setPreferencesManually;
        private bool _scanWithWiredScanner;
        private bool _scannerInDevice;
        private bool _connectToScanner;
        private bool _receiveNotifications;
        private bool _receiveNotificationsEnabled;

        /// <summary>
        /// Предоставляет список доступных языков.
        /// </summary>
        public readonly Dictionary<string, string> LanguageDictionary = new Dictionary<string, string>
        {
            { "ru", WmsResources.Russian },
            { "uk", WmsResources.Ukrainian },
            { "en", WmsResources.English }
        };

        /// <summary>
        /// Предоставляет список типов печати.
        /// </summary>
        public readonly Dictionary<string, string> PrintTypesDictionary = new Dictionary<string, string>
        {
            { "SR", WmsResources.ByPrinterName },
            { "BT", WmsResources.Bluetooth },
            { "WF", WmsResources.WiFi },
            { "LP", WmsResources.LocalPrinter }
        };

        /// <summary>
        /// Предоставляет список размеров учеличения фотографий.
        /// </summary>
        public readonly Dictionary<PhotoSize, string> PhotoSizes = new Dictionary<PhotoSize, string>
        {
            { PhotoSize.Full, WmsResources.OriginalSize },
            { PhotoSize.Large, WmsResources.Big },
            { PhotoSize.Medium, WmsResources.Medium },
            { PhotoSize.Small, WmsResources.Small }
        };

        #endregion

        #region Constructors

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="SettingsViewModel" />
        /// </summary>
        public SettingsViewModel()
        {
            Title = WmsResources.Settings;
            LanguageOptions = new List<string>();
            PrinterOptions = new List<string>();

            var versionProvider = new VersionProvider();
            // An empty or blank assembly code becomes "0", so the version always has a trailing
            // build part, for example "1.4" and no code gives "1.4.0".
            var assemblyBuild = string.IsNullOrWhiteSpace(versionProvider.AssemblyCode) ? "0" : versionProvider.AssemblyCode;
            VersionName = $"{versionProvider.VersionName}.{assemblyBuild}";

            // Only the stored notification flag is read here; ReceiveNotificationsEnabled is never
            // loaded from storage and stays false until something sets it.
            _receiveNotifications = Settings.SignalAboutNotifications;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Only UWP gets a 25-unit top margin; every other platform gets a zero thickness.
        /// </summary>
        public Thickness CustomMargin => Device.RuntimePlatform == Device.UWP ? new Thickness(0, 25, 0, 0) : default;

        /// <summary>
        /// Получает или задает список доступных языков.
        /// </summary>
        public List<string> LanguageOptions { get; set; }

        /// <summary>
        /// Получает или задает список доступных принтеров.
        /// </summary>
        public List<string> PrinterOptions { get; set; }

        public bool AutomaticallyOfflineMode
        {
            get => WmsStandard.Helpers.Settings.AutomaticallyOfflineMode;
            set => WmsStandard.Helpers.Settings.AutomaticallyOfflineMode = value;
        }

        /// <summary>
        /// Получает или задает имя и версию приложения.
        /// </summary>
        public string VersionName
        {
            get => _versionName;
            set => SetPropertyChanged(ref _versionName, value);
        }

        /// <summary>
        /// Takes the first url marked as current; with none marked this is null rather than an
        /// exception.
        /// </summary>
        public string ServerName => Settings.Urls.FirstOrDefault(url => url.IsCurrent)?.Title;

        /// <summary>
        /// Reads the same current url as ServerName, so both are null together when no url is
        /// current.
        /// </summary>
        public string ServerUrl => Settings.Urls.FirstOrDefault(url => url.IsCurrent)?.FullWebServiceUrl;

        /// <summary>
        /// Возвращает или задает обозначение использования ручной настройки заполнения полей.
        /// </summary>
        public bool SetPreferencesManually
        {
            // The getter reads storage, not the backing field; the field exists only so
            // SetPropertyChanged can compare and raise the change event.
            get => WmsStandard.Helpers.Settings.CustomPrintType;
            set
            {
                // Storage is written before the change event so that listeners reading the
                // property see the new value.
                WmsStandard.Helpers.Settings.CustomPrintType = value;
                SetPropertyChanged(ref _setPreferencesManually, value);
            }
        }

        /// <summary>
        /// Возвращает или задает обозначение использования проводных сканеров.
        /// </summary>
        public bool ScanWithWiredScanner
        {
            get => Settings.ScanWithWiredScanner;
            set
            {
                Settings.ScanWithWiredScanner = value;
                SetPropertyChanged(ref _scanWithWiredScanner, value);
            }
        }

        /// <summary>
        /// Возвращает или задает обозначение использования сканера встроенного в планшет.
        /// </summary>
        public bool ScannerInDevice
        {
            // On any platform but Android this reports false even when the stored flag is true,
            // while the setter still stores what it is given.
            get => Settings.ScannerInDevice && Device.RuntimePlatform == Device.Android;
            set
            {
                Settings.ScannerInDevice = value;
                SetPropertyChanged(ref _scannerInDevice, value);
            }
        }

        /// <summary>
        /// Возвращает или задает обозначение использования Bluetooth сканера.
        /// </summary>
        public bool ConnectToScanner
        {
            // The same Android-only masking as ScannerInDevice applies, so a value set on another
            // platform reads back as false.
            get => Settings.ConnectToScanner && Device.RuntimePlatform == Device.Android;
            set
            {
                Settings.ConnectToScanner = value;
                SetPropertyChanged(ref _connectToScanner, value);
            }
        }

        /// <summary>
        /// Возвращает или задает номер страницы данных.
        /// </summary>
        public string UsagePage
        {
            get => Settings.UsagePage;
            set => Settings.UsagePage = value;
        }

        /// <summary>
        /// Возвращает или задает номер вида данных.
        /// </summary>
        public string UsageId
        {
            get => Settings.UsageId;
            set => Settings.UsageId = value;
        }

        /// <summary>
        /// Возвращает или задает действие использования сканера.
        /// </summary>
        public string ScanIntentAction
        {
            get => Settings.ScanIntentAction;
            set => Settings.ScanIntentAction = value;
        }

        /// <summary>
        /// Возвращает или задает данные полученные от сканера.
        /// </summary>
        public string ScanIntentStringExtra
        {
            get => Settings.ScanIntentStringExtra;
            set => Settings.ScanIntentStringExtra = value;
        }

        /// <summary>
        /// Возвращает или задает обозначение звука при сканировании.
        /// </summary>
        public bool SoundOnScan
        {
            get => Settings.SoundOnScan;
            set => Settings.SoundOnScan = value;
        }

        /// <summary>
        /// Возвращает или задает обозначение перезапуска сканирования при ошибке.
        /// </summary>
        public bool ReScan
        {
            get => Settings.ReScan;
            set => Settings.ReScan = value;
        }

        /// <summary>
        /// Возвращает или задает обозначение использования всех форматов штрихкода.
        /// </summary>
        public bool AvailableAllBarcodeFormats
        {
            get => Settings.AvailableAllBarcodeFormats;
            set => Settings.AvailableAllBarcodeFormats = value;
        }

        /// <summary>
        /// Возвращает или задает обозначение использования QR кода.
        /// </summary>
        public bool QrCodeAvailable
        {
            get => Settings.QrCodeAvailable;
            set => Settings.QrCodeAvailable = value;
        }

        /// <summary>
        /// Возвращает или задает обозначение использования EAN13 штрихкода.
        /// </summary>
        public bool BarcodeEan13Available
        {
            get => Settings.BarcodeEAN13Available;
            set => Settings.BarcodeEAN13Available = value;
        }

        /// <summary>
        /// Возвращает или задает обозначение использования EAN8 штрихкода.
        /// </summary>
        public bool BarcodeEan8Available
        {
            get => Settings.BarcodeEAN8Available;
            set => Settings.BarcodeEAN8Available = value;
        }

        /// <summary>
        /// Возвращает или задает обозначение использования 128 штрихкода.
        /// </summary>
        public bool Barcode128Available
        {
            get => Settings.Barcode128Available;
            set => Settings.Barcode128Available = value;
        }

        /// <summary>
        /// Unlike the scanner flags, this reads the field loaded in the constructor, so a stored
        /// value changed elsewhere after construction is not reflected here.
        /// </summary>
        public bool ReceiveNotifications
        {
            get => _receiveNotifications;
            set
            {
                // The event is raised before storage is written, so a listener that reads
                // Settings.SignalAboutNotifications during the event still sees the old value.
                SetPropertyChanged(ref _receiveNotifications, value);
                Settings.SignalAboutNotifications = value;
            }
        }

        /// <summary>
        /// This flag lives only in memory and is never persisted.
        /// </summary>
        public bool ReceiveNotificationsEnabled
        {
            get => _receiveNotificationsEnabled;
            set => SetPropertyChanged(ref _receiveNotificationsEnabled, value);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Выбор нового типа печати.
        /// </summary>
        /// <param name="printType">Тип печати.</param>
        /// <param name="address">Адрес для указанного типа печати.</param>
        public void SelectNewPrintType(string printType, string address)
        {
            // The print type and the address are stored in two different settings classes, and
            // they are not written together as one step.
            WmsStandard.Helpers.Settings.PrintType = printType;
            // The address is stored as given, with no check that it suits the print type, for
            // example a Bluetooth address under the "WF" type.
            Common.ZplPrinting.Helpers.Settings.PrintAddress = address;
        }

        #endregion
    }
}
