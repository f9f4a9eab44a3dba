/*
 * Keeps the addresses shown on the settings page in step with Settings.Urls: Reload and Store each
 * read the saved list, change it, mark one entry as current and write the whole list back.
 * StoredUrl ties each entry, possibly edited on screen, to the address it was saved under, so
 * later edits and deletes still find it. _currentUrl holds the address last known to be in use, so
 * Reload sends "UrlChanged" only when that address moved. Store sends it when the entry was new or
 * not yet current.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows.Input;
using Common.CoreStandard.Helpers;
using Common.CoreStandard.Model;
using Common.CoreStandard.Tools;
using Common.CoreStandard.View;
using EUSignStandardCommon.Model;
using Newtonsoft.Json;
using Plugin.NetStandardStorage.Abstractions.Interfaces;
using Xamarin.Forms;
using AppResources = Common.CoreStandard.Properties.Resources;

namespace Common.CoreStandard.ViewModel
{
    /// <summary>
    /// The saved web-service addresses (Settings.Urls). An address announced with "UrlAdded" is saved as the one in use;
    /// each change of the address in use is announced with "UrlChanged".
    /// </summary>
    public class UrlSettingsViewModel : BaseViewModel
    {
        /// <summary>
        /// The address in use when the view model was built or last reloaded; Reload compares
        /// against it to decide whether to announce a change.
        /// </summary>
        private string _currentUrl = Settings.Url;

        public UrlSettingsViewModel()
        {
            Title = AppResources.WebServiceUrl;
            // Store saves the added address as current. Remembering it here makes a later Reload
            // compare against the added address rather than the old one.
            MessagingCenter.Subscribe<ApplicationBase, WebServiceURLViewModel>(this, "UrlAdded", (sender, url) =>
            {
                Store(url);
                _currentUrl = url.FullWebServiceUrl;
            });
            Reload();
        }

        public ObservableCollectionFast<WebServiceURLViewModel> Urls { get; } = new ObservableCollectionFast<WebServiceURLViewModel>();

        /// <summary>
        /// Lists the saved addresses and marks the one in use. An address changed on the edit page is saved when it could
        /// be connected to (it is then the one in use).
        /// </summary>
        public void Reload(WebServiceURLViewModel editedUrl = null)
        {
            var urls = Settings.Urls;
            // The edited entry replaces the saved entry found by StoredUrl, its address before the
            // edit. For example, an entry saved as "a" and edited to "b" replaces "a". An
            // editedUrl that is not current, or none at all, gives -1 and leaves the list as it
            // was read.
            var index = editedUrl?.IsCurrent == true ? urls.FindIndex(url => url.FullWebServiceUrl == editedUrl.StoredUrl) : -1;
            if (index >= 0)
            {
                urls[index] = editedUrl;
            }

            // The entry marked current is the first whose address equals Settings.Url. When none
            // matches, no entry is marked and nothing is announced.
            var current = urls.FirstOrDefault(url => url.FullWebServiceUrl == Settings.Url);
            foreach (var url in urls)
            {
                url.IsCurrent = url == current;
                // Resetting StoredUrl to the present address lets the next Reload or delete find
                // the entry under the address now saved.
                url.StoredUrl = url.FullWebServiceUrl;
            }

            Settings.Urls = urls;
            Urls.Reset(urls);
            // Announces only a move of the current address. For example, with _currentUrl "a" and
            // Settings.Url now "b", "UrlChanged" is sent with the "b" entry.
            if (current != null && current.FullWebServiceUrl != _currentUrl)
            {
                MessagingCenter.Send(ApplicationBase.Current, "UrlChanged", current);
            }

            // Taken from Settings.Url even when no entry matched, so the next comparison starts
            // from the address now in use.
            _currentUrl = Settings.Url;
        }

        /// <summary>
        /// Saves the address (adding it when it is new) as the one in use, and announces it when it was not.
        /// </summary>
        public static void Store(WebServiceURLViewModel webServiceUrl)
        {
            var urls = Settings.Urls;
            var index = urls.FindIndex(url => url.FullWebServiceUrl == webServiceUrl.FullWebServiceUrl);
            // With the saved list [a (current), b], storing b gives index 1, which is not current,
            // so b is replaced, made current and announced. Storing a again finds the current
            // entry and sends nothing. The flag is read before the entry is replaced.
            var isChanged = index < 0 || !urls[index].IsCurrent;
            if (index < 0)
            {
                urls.Add(webServiceUrl);
            }
            else
            {
                urls[index] = webServiceUrl;
            }

            foreach (var url in urls)
            {
                // The stored object becomes the current entry and every other entry is cleared.
                url.IsCurrent = url == webServiceUrl;
            }

            Settings.Urls = urls;
            // StoredUrl is not part of the saved form, so it is set on the caller's object to the
            // address it is now saved under.
            webServiceUrl.StoredUrl = webServiceUrl.FullWebServiceUrl;
            if (isChanged)
            {
                MessagingCenter.Send(ApplicationBase.Current, "UrlChanged", webServiceUrl);
            }
        }

        /// <summary>
        /// One web-service address: as typed and as reached (FullWebServiceUrl), and how it is connected to (client
        /// certificate, lenient SSL, secure gateway with its key).
        /// </summary>
        public class WebServiceURLViewModel : BaseViewModel
        {
            private string _webServiceUrl;
            private string _fullWebServiceUrl = string.Empty;
            private bool _isCurrent;
            private bool _isSecure;
            private int _localPort;
            private ClientCertificate _clientCertificate;
            private bool _useClientCertificate;
            private List<IFile> _clientCertFiles;
            private bool _useInsecureSSLHander;
            private string _gatewayAddress;
            private int _gatewayPort;
            private bool _useHardwareKey;
            private HardwareKey _hardwareKey;
            private string _fileKeyName;
            private KCC _certificationCenter;
            private ICommand _deleteCommand;
            private ICommand _scanCommand;

            /// <summary>
            /// The address the entry is saved under (Settings.Urls gives new entries on each read).
            /// </summary>
            [JsonIgnore]
            internal string StoredUrl { get; set; }

            public string WebServiceUrl
            {
                get { return _webServiceUrl; }
                set { SetPropertyChanged(ref _webServiceUrl, value); }
            }

            public string FullWebServiceUrl
            {
                get { return _fullWebServiceUrl; }
                set { SetPropertyChanged(ref _fullWebServiceUrl, value); }
            }

            public bool IsCurrent
            {
                get { return _isCurrent; }
                set { SetPropertyChanged(ref _isCurrent, value); }
            }

            public bool IsSecure
            {
                get { return _isSecure; }
                set { SetPropertyChanged(ref _isSecure, value); }
            }

            public int LocalPort
            {
                get { return _localPort; }
                set { SetPropertyChanged(ref _localPort, value); }
            }

            /// <summary>
            /// A certificate chosen on the edit page; it is kept in IClientCertificateStorage, not with the address.
            /// </summary>
            [JsonIgnore]
            public ClientCertificate ClientCertificate
            {
                get { return _clientCertificate; }
                set
                {
                    SetPropertyChanged(ref _clientCertificate, value);
                    // Raised with the certificate so bindings on the shown name refresh; the name
                    // is null while no certificate is set.
                    SetPropertyChanged(nameof(ClientCertificateName));
                }
            }

            [JsonIgnore]
            public string ClientCertificateName => ClientCertificate?.FileName;

            public bool UseClientCertificate
            {
                get { return _useClientCertificate; }
                set { SetPropertyChanged(ref _useClientCertificate, value); }
            }

            [JsonIgnore]
            public List<IFile> ClientCertFiles
            {
                get { return _clientCertFiles; }
                set
                {
                    SetPropertyChanged(ref _clientCertFiles, value);
                    // The list of file names is refreshed the same way and is null while no files
                    // are set.
                    SetPropertyChanged(nameof(CertificatesNames));
                }
            }

            [JsonIgnore]
            public List<string> CertificatesNames => ClientCertFiles?.Select(file => file.Name).ToList();

            public bool UseInsecureSSLHander
            {
                get { return _useInsecureSSLHander; }
                set { SetPropertyChanged(ref _useInsecureSSLHander, value); }
            }

            /// <summary>
            /// False when no application is current, so the check box stays hidden.
            /// </summary>
            [JsonIgnore]
            public bool IsInsecureSSLHanderCheckBoxVisible => ApplicationBase.Current?.ShowInsecureSSLHanderCheckBox == true;

            public string GatewayAddress
            {
                get { return _gatewayAddress; }
                set { SetPropertyChanged(ref _gatewayAddress, value); }
            }

            public int GatewayPort
            {
                get { return _gatewayPort; }
                set { SetPropertyChanged(ref _gatewayPort, value); }
            }

            public bool UseHardwareKey
            {
                get { return _useHardwareKey; }
                set { SetPropertyChanged(ref _useHardwareKey, value); }
            }

            public HardwareKey HardwareKey
            {
                get { return _hardwareKey; }
                set { SetPropertyChanged(ref _hardwareKey, value); }
            }

            public string FileKeyName
            {
                get { return _fileKeyName; }
                set { SetPropertyChanged(ref _fileKeyName, value); }
            }

            public KCC CertificationCenter
            {
                get { return _certificationCenter; }
                set { SetPropertyChanged(ref _certificationCenter, value); }
            }

            /// <summary>
            /// Removes the address from the saved ones.
            /// </summary>
            [JsonIgnore]
            public ICommand DeleteCommand => _deleteCommand ?? (_deleteCommand = new Command(() =>
            {
                var urls = Settings.Urls;
                // Removes every saved entry under the address this one was saved under, or under
                // its present address when it was never saved. An entry edited but not yet saved
                // is still found this way.
                urls.RemoveAll(url => url.FullWebServiceUrl == (StoredUrl ?? FullWebServiceUrl));
                Settings.Urls = urls;
            }));

            /// <summary>
            /// Takes the address from a scanned QR code.
            /// </summary>
            [JsonIgnore]
            public ICommand ScanCommand => _scanCommand ?? (_scanCommand = new Command(async () =>
            {
                var text = await QrScanPage.Scan();
                // A cancelled or blank scan leaves the typed address untouched; otherwise the text
                // is trimmed of surrounding whitespace.
                if (!string.IsNullOrWhiteSpace(text))
                {
                    WebServiceUrl = text.Trim();
                }
            }));

            [OnDeserialized]
            private void onDeserialized(StreamingContext context)
            {
                // StoredUrl is not read from the saved form, so entries read back from
                // Settings.Urls take their saved address here.
                StoredUrl = FullWebServiceUrl;
            }
        }
    }
}
