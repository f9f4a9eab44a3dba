/*
 * Application settings as static properties. Most of them read and write Xamarin.Essentials
 * Preferences on every access, so each get sees the last stored value and each set is persisted at
 * once. Lists and objects are stored as JSON text. The address list and the certification file
 * also keep a static in-memory copy, and the address list notices when its stored text changes.
 * The session ticket, the server properties and the signature setting live only in static fields,
 * so they are gone when the process ends. Defaults come from ApplicationBase.Current when there is
 * one, otherwise from built-in values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.CoreStandard.Model;
using Common.CoreStandard.ViewModel;
using Newtonsoft.Json;
using Xamarin.Essentials;

namespace Common.CoreStandard.Helpers
{
    /// <summary>
    /// Settings kept through Xamarin.Essentials Preferences; the apps' Settings derive from it. The ticket, properties and
    /// signature setting of the session are held in memory only.
    /// </summary>
    public class Settings
    {
        /// <summary>
        /// Preference keys. Stored values are read back by key alone, so changing any of these
        /// strings makes the earlier values unreachable.
        /// </summary>
        private const string _urlKey = "URLKEY";
        private const string _urlsKey = "URLSKEY";
        private const string _cultureKey = "CULTUREKEY";
        private const string _userLoginKey = "USERLOGINKEY";
        private const string _userIdKey = "USERIDKEY";
        private const string _userNameKey = "USERNAMEKEY";
        private const string _rememberMeKey = "REMEMBERMEKEY";
        private const string _saveOfflineCredentialsKey = "SAVEOFFLINECREDENTIALSKEY";
        private const string _checkNetworkStatusKey = "CHECKNETWORKSTATUSKEY";
        private const string _useClientCertificateKey = "USECLIENTCERTIFICATEKEY";
        private const string _showedTipsKey = "SHOWEDTIPSKEY";
        private const string _isLoggingEnabledKey = "ISLOGGINGENABLEDKEY";
        private const string _signalAboutNotificationsKey = "SIGNALABOUTNOTIFICATIONSKEY";
        private const string _soundKey = "SOUNDKEY";
        private const string _signTypeKey = "SIGNTYPEKEY";
        private const string _depositSignUrlKey = "DEPOSITSIGNURLKEY";
        private const string _googleTokenUrlKey = "GOOGLETOKENURLKEY";
        private const string _crashReportUrlKey = "CRASHREPORTURLKEY";
        private const string _depositSignTokenKey = "DEPOSITSIGNTOKENKEY";
        private const string _depositSignKeyNameKey = "DEPOSITSIGNKEYNAMEKEY";
        private const string _certificationFileKey = "CERTIFICATIONFILEKEY";
        private const string _temporaryFilesKey = "TEMPORARYFILESKEY";

        /// <summary>
        /// The last deserialized address list and the JSON text it came from. The Urls getter
        /// reuses the list only while the stored text still equals _urlsJson.
        /// </summary>
        private static List<UrlSettingsViewModel.WebServiceURLViewModel> _urls;
        private static string _urlsJson;
        /// <summary>
        /// Cached after the first read that finds a stored file. While nothing is stored it stays
        /// null, so each get reads Preferences again.
        /// </summary>
        private static CertificationFileModel _certificationFile;
        /// <summary>
        /// Held only in memory and created empty on the first read of Properties.
        /// </summary>
        private static Model.Properties _properties;

        #region Session

        /// <summary>
        /// Kept in memory only. After a restart it is null until the next sign-in, even when
        /// UserLogin is still stored.
        /// </summary>
        public static string Ticket { get; set; }

        /// <summary>
        /// Needs both the in-memory ticket and the stored login, and an empty string counts as
        /// missing just like null. So right after a restart this is false even though a login is
        /// saved.
        /// </summary>
        public static bool IsAutenticated => !string.IsNullOrEmpty(Ticket) && !string.IsNullOrEmpty(UserLogin);

        public static string UserLogin
        {
            get => Preferences.Get(_userLoginKey, null);
            set => Preferences.Set(_userLoginKey, value);
        }

        public static string UserId
        {
            get => Preferences.Get(_userIdKey, null);
            set => Preferences.Set(_userIdKey, value);
        }

        public static string UserName
        {
            get => Preferences.Get(_userNameKey, null);
            set => Preferences.Set(_userNameKey, value);
        }

        /// <summary>
        /// Whether the last sign-in was remembered: the app then signs in again with the stored account on start.
        /// </summary>
        public static bool RememberMe
        {
            get => Preferences.Get(_rememberMeKey, false);
            set => Preferences.Set(_rememberMeKey, value);
        }

        /// <summary>
        /// Keeps the account of every sign-in, so the user can sign in without a network.
        /// </summary>
        public static bool SaveLocalOfflineUserCredentials
        {
            get => Preferences.Get(_saveOfflineCredentialsKey, false);
            set => Preferences.Set(_saveOfflineCredentialsKey, value);
        }

        /// <summary>
        /// No call is sent to the server while the network is unreachable.
        /// </summary>
        public static bool CheckNetworkStatus
        {
            get => Preferences.Get(_checkNetworkStatusKey, false);
            set => Preferences.Set(_checkNetworkStatusKey, value);
        }

        #endregion

        #region Server

        public static string Url
        {
            // With no stored address this falls back to the application's default, or to null when
            // no ApplicationBase is current.
            get => Preferences.Get(_urlKey, ApplicationBase.Current?.DefaultUrl);
            set => Preferences.Set(_urlKey, value);
        }

        /// <summary>
        /// The saved addresses; the default address alone until others are saved. The same objects are returned while the
        /// stored list is unchanged, so changes made to them show at once and are stored when the list is assigned back.
        /// </summary>
        public static List<UrlSettingsViewModel.WebServiceURLViewModel> Urls
        {
            get
            {
                var json = Preferences.Get(_urlsKey, null);
                // When nothing is stored, a fresh default list is built on every call, so changes
                // made to it are lost unless the list is assigned back to Urls.
                if (json == null)
                    return defaultUrls();

                // Deserializes again only when the stored text differs from the text the cached
                // list came from; otherwise the same instances are returned.
                if (_urls == null || json != _urlsJson)
                {
                    _urls = JsonConvert.DeserializeObject<List<UrlSettingsViewModel.WebServiceURLViewModel>>(json);
                    _urlsJson = json;
                }
                return _urls;
            }
            set
            {
                _urls = value;
                // Caching the exact serialized text makes the next get compare equal, so it keeps
                // returning value itself rather than a fresh copy.
                _urlsJson = value == null ? null : JsonConvert.SerializeObject(value);
                Preferences.Set(_urlsKey, _urlsJson);
            }
        }

        /// <summary>
        /// The saved entry of the current address, or an empty one.
        /// </summary>
        public static UrlSettingsViewModel.WebServiceURLViewModel WebServiceURL =>
            Urls.FirstOrDefault(u => u.FullWebServiceUrl == Url) ?? new UrlSettingsViewModel.WebServiceURLViewModel();

        /// <summary>
        /// Reads from the entry whose FullWebServiceUrl equals Url exactly. When none matches, it
        /// reads from a new empty entry, so the result is whatever a new entry holds.
        /// </summary>
        public static bool IsSecureConnection => WebServiceURL.IsSecure;

        /// <summary>
        /// The reserve address crash reports are also sent to.
        /// </summary>
        public static string CrashReportUrl
        {
            get => Preferences.Get(_crashReportUrlKey, "https://m.vendor.example/ws/webservice.asmx");
            set => Preferences.Set(_crashReportUrlKey, value);
        }

        /// <summary>
        /// Where Google's sign-in code is exchanged for an access token.
        /// </summary>
        public static string GoogleTokenUrl
        {
            get => Preferences.Get(_googleTokenUrlKey, "https://www.googleapis.com/oauth2/v4/token");
            set => Preferences.Set(_googleTokenUrlKey, value);
        }

        public static bool UseClientCertificate
        {
            get => Preferences.Get(_useClientCertificateKey, false);
            set => Preferences.Set(_useClientCertificateKey, value);
        }

        /// <summary>
        /// Names the folders the signature library keeps the keys of this server in.
        /// </summary>
        public static string ServerId => Uri.TryCreate(Url, UriKind.Absolute, out var uri) ? uri.Host : Url;

        /// <summary>
        /// Returns the stored UserId, which is null until a user id has been saved.
        /// </summary>
        public static string StorageUserId => UserId;

        #endregion

        #region Locale and properties

        /// <summary>
        /// Two-letter language code; the application's default culture until one is chosen.
        /// </summary>
        public static string Culture
        {
            // Lookup order: the stored choice, then the application's default culture, then "en".
            // A missing application, or a default of null, both fall through to "en".
            get => Preferences.Get(_cultureKey, null) ?? ApplicationBase.Current?.DefaultCulture ?? "en";
            set => Preferences.Set(_cultureKey, value);
        }

        /// <summary>
        /// Never null: empty properties until the server's are loaded.
        /// </summary>
        public static Model.Properties Properties
        {
            // Created lazily so callers never get null. Assigning null resets it to a new empty
            // object on the next read.
            get => _properties ?? (_properties = new Model.Properties());
            set => _properties = value;
        }

        /// <summary>
        /// Set separately from Properties, which is non-null even before anything is loaded. Check
        /// this flag to know whether the server's values are in place.
        /// </summary>
        public static bool IsPropertiesLoaded { get; set; }

        public static HashSet<string> ShowedTips
        {
            // Deserialized anew on each get, so adding to the returned set stores nothing until
            // the set is assigned back. For example, ShowedTips.Add(x) alone is lost, while var s
            // = ShowedTips; s.Add(x); ShowedTips = s; keeps x.
            get => getJson<HashSet<string>>(_showedTipsKey) ?? new HashSet<string>();
            set => setJson(_showedTipsKey, value);
        }

        public static bool IsLoggingEnabled
        {
            get => Preferences.Get(_isLoggingEnabledKey, false);
            set => Preferences.Set(_isLoggingEnabledKey, value);
        }

        #endregion

        #region Notifications

        public static bool SignalAboutNotifications
        {
            // Defaults to true, as does Sound, so notifications signal until the user turns them
            // off.
            get => Preferences.Get(_signalAboutNotificationsKey, true);
            set => Preferences.Set(_signalAboutNotificationsKey, value);
        }

        public static bool Sound
        {
            get => Preferences.Get(_soundKey, true);
            set => Preferences.Set(_soundKey, value);
        }

        #endregion

        #region Signing

        public static SignType SignType
        {
            // Stored as its integer value, with SignType.File as the default. Any stored integer
            // is cast back unchecked, so a number outside the enum comes back as an unnamed
            // SignType.
            get => (SignType)Preferences.Get(_signTypeKey, (int)SignType.File);
            set => Preferences.Set(_signTypeKey, (int)value);
        }

        /// <summary>
        /// Memory only, like Ticket, and null until something assigns it.
        /// </summary>
        public static GlSign GlSign { get; set; }

        /// <summary>
        /// Address of the cloud key service.
        /// </summary>
        public static string DepositSignUrl
        {
            get => Preferences.Get(_depositSignUrlKey, "https://depositsign.com/api/v1/fenmenix");
            set => Preferences.Set(_depositSignUrlKey, value);
        }

        /// <summary>
        /// Bearer token of the cloud key account.
        /// </summary>
        public static string DepositSignToken
        {
            get => Preferences.Get(_depositSignTokenKey, null);
            set => Preferences.Set(_depositSignTokenKey, value);
        }

        public static string DepositSignKeyName
        {
            // Null until a key name has been stored.
            get => Preferences.Get(_depositSignKeyNameKey, null);
            set => Preferences.Set(_depositSignKeyNameKey, value);
        }

        /// <summary>
        /// Read once; changes made to the returned object are stored when it is assigned again.
        /// </summary>
        public static CertificationFileModel CurrentCertificationFile
        {
            // Stored null or empty text reads as null. Because nothing is cached in that case,
            // each get reads Preferences again until a file is stored.
            get => _certificationFile ?? (_certificationFile = getJson<CertificationFileModel>(_certificationFileKey));
            set
            {
                // The memory copy and the stored text change together, so later gets return value
                // without reading it back.
                _certificationFile = value;
                setJson(_certificationFileKey, value);
            }
        }

        #endregion

        #region Scanner and printing

        public static bool ScanWithWiredScanner
        {
            // These scanner settings use the property name as the key through nameof, so renaming
            // a property loses its stored value.
            get => Preferences.Get(nameof(ScanWithWiredScanner), false);
            set => Preferences.Set(nameof(ScanWithWiredScanner), value);
        }

        public static bool ScannerInDevice
        {
            get => Preferences.Get(nameof(ScannerInDevice), false);
            set => Preferences.Set(nameof(ScannerInDevice), value);
        }

        public static bool ConnectToScanner
        {
            get => Preferences.Get(nameof(ConnectToScanner), false);
            set => Preferences.Set(nameof(ConnectToScanner), value);
        }

        public static bool SoundOnScan
        {
            // SoundOnScan and AvailableAllBarcodeFormats default to true, while each single-format
            // switch defaults to false.
            get => Preferences.Get(nameof(SoundOnScan), true);
            set => Preferences.Set(nameof(SoundOnScan), value);
        }

        public static bool ReScan
        {
            get => Preferences.Get(nameof(ReScan), false);
            set => Preferences.Set(nameof(ReScan), value);
        }

        public static bool AvailableAllBarcodeFormats
        {
            get => Preferences.Get(nameof(AvailableAllBarcodeFormats), true);
            set => Preferences.Set(nameof(AvailableAllBarcodeFormats), value);
        }

        public static bool QrCodeAvailable
        {
            get => Preferences.Get(nameof(QrCodeAvailable), false);
            set => Preferences.Set(nameof(QrCodeAvailable), value);
        }

        public static bool BarcodeEAN13Available
        {
            get => Preferences.Get(nameof(BarcodeEAN13Available), false);
            set => Preferences.Set(nameof(BarcodeEAN13Available), value);
        }

        public static bool BarcodeEAN8Available
        {
            get => Preferences.Get(nameof(BarcodeEAN8Available), false);
            set => Preferences.Set(nameof(BarcodeEAN8Available), value);
        }

        public static bool Barcode128Available
        {
            get => Preferences.Get(nameof(Barcode128Available), false);
            set => Preferences.Set(nameof(Barcode128Available), value);
        }

        public static string UsagePage
        {
            get => Preferences.Get(nameof(UsagePage), null);
            set => Preferences.Set(nameof(UsagePage), value);
        }

        public static string UsageId
        {
            get => Preferences.Get(nameof(UsageId), null);
            set => Preferences.Set(nameof(UsageId), value);
        }

        public static string ScanIntentAction
        {
            // The scanner text settings are null until configured.
            get => Preferences.Get(nameof(ScanIntentAction), null);
            set => Preferences.Set(nameof(ScanIntentAction), value);
        }

        public static string ScanIntentStringExtra
        {
            get => Preferences.Get(nameof(ScanIntentStringExtra), null);
            set => Preferences.Set(nameof(ScanIntentStringExtra), value);
        }

        public static string ScannerName
        {
            get => Preferences.Get(nameof(ScannerName), null);
            set => Preferences.Set(nameof(ScannerName), value);
        }

        /// <summary>
        /// Files to delete later; a copy is returned, so the changed list is assigned back.
        /// </summary>
        public static List<string> TemporaryFiles
        {
            // Nothing stored, or empty text, gives a new empty list.
            get => getJson<List<string>>(_temporaryFilesKey) ?? new List<string>();
            set => setJson(_temporaryFilesKey, value);
        }

        #endregion

        private static List<UrlSettingsViewModel.WebServiceURLViewModel> defaultUrls()
        {
            // Builds the fallback list from ApplicationBase's DefaultUrl. With no current
            // application, or an empty address, the list is empty.
            var urls = new List<UrlSettingsViewModel.WebServiceURLViewModel>();
            var defaultUrl = ApplicationBase.Current?.DefaultUrl;
            if (!string.IsNullOrEmpty(defaultUrl))
            {
                // DefaultUrl must be an absolute address, because new Uri needs one to give the
                // host used as Title. IsCurrent is true only when Url equals it exactly.
                urls.Add(new UrlSettingsViewModel.WebServiceURLViewModel
                {
                    Title = new Uri(defaultUrl).Host,
                    WebServiceUrl = defaultUrl,
                    FullWebServiceUrl = defaultUrl,
                    IsCurrent = defaultUrl == Url
                });
            }
            return urls;
        }

        private static T getJson<T>(string key) where T : class
        {
            // Null or empty stored text gives null, so callers can supply their own default with
            // ??. Text that is not valid JSON makes the deserializer throw.
            var value = Preferences.Get(key, null);
            return string.IsNullOrEmpty(value) ? null : JsonConvert.DeserializeObject<T>(value);
        }

        private static void setJson(string key, object value)
        {
            // A null value is stored as null rather than serialized, so the next getJson on this
            // key returns null.
            Preferences.Set(key, value == null ? null : JsonConvert.SerializeObject(value));
        }
    }
}
