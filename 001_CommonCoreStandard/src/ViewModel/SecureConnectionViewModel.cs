/*
 * Edits and opens a secure gateway connection for a web service entry, extending the signature
 * login model with a gateway address, a port and a service URL. FillData loads an existing entry
 * and marks the model as not new. Connect then checks the input, opens the gateway with the chosen
 * key, points the service address at a localhost port, checks that address and stores it in
 * Settings. New entries are announced with an "UrlAdded" message while edited ones are saved back
 * into Settings.Urls, and in both cases an "UrlChanged" message follows.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Common.CoreStandard.Helpers;
using Common.CoreStandard.Properties;
using Acr.UserDialogs;
using Common.CoreStandard.Tools;
using Xamarin.Forms;
using EUSignStandardCommon;
using EUSignStandardCommon.Model;

namespace Common.CoreStandard.ViewModel
{
    public class SecureConnectionViewModel : SignatureLoginViewModel
    {
        private String _gatewayAddress;
        public String GatewayAddress
        {
            get { return _gatewayAddress; }
            set
            {
                SetPropertyChanged(ref _gatewayAddress, value);
            }
        }

        /// <summary>
        /// Kept as text so it can be bound to an entry field; Connect parses it to an int before it
        /// is used.
        /// </summary>
        private String _gatewayPort;
        public String GatewayPort
        {
            get { return _gatewayPort; }
            set
            {
                SetPropertyChanged(ref _gatewayPort, value);
            }
        }

        private String _webServiceUrl;
        public String WebServiceUrl
        {
            get { return _webServiceUrl; }
            set
            {
                SetPropertyChanged(ref _webServiceUrl, value);
            }
        }

        /// <summary>
        /// True until FillData loads an existing entry; Connect uses it to choose between
        /// announcing a new entry and saving the edited list.
        /// </summary>
        private bool _isNew = true;
        public bool IsNew
        {
            get { return _isNew; }
            set
            {
                SetPropertyChanged(ref _isNew, value);
            }
        }

        /// <summary>
        /// The entry being edited, set by FillData; it is null for a new connection, and then
        /// Connect always builds a fresh entry.
        /// </summary>
        private UrlSettingsViewModel.WebServiceURLViewModel _webServiceVM;
        public void FillData(UrlSettingsViewModel.WebServiceURLViewModel webServiceVM)
        {
            IsNew = false;
            _webServiceVM = webServiceVM;
            Title = webServiceVM.Title;
            GatewayAddress = webServiceVM.GatewayAddress;
            GatewayPort = webServiceVM.GatewayPort.ToString();
            WebServiceUrl = webServiceVM.WebServiceUrl;
            UseHardwareKey = webServiceVM.UseHardwareKey;
            CertificationCenter = webServiceVM.CertificationCenter;
            if (UseHardwareKey)
            {
                KeyName = webServiceVM.HardwareKey.Name;
                Key = webServiceVM.HardwareKey;
            }
            else
            {
                KeyName = webServiceVM.FileKeyName;
                Password = webServiceVM.FileKeyName;
            }
            // Must come last: the KeyName setter above resets UseSavedKey to false, so the saved
            // key flag only holds when it is set after the key name.
            UseSavedKey = true;
        }

        public async Task<bool> Connect()
        {

            // On iOS a key picked from a file is read into memory as a PrivateKey before
            // validation, because ValidateInputData needs Key to be set when no saved key is used.
            if (!UseSavedKey && Device.RuntimePlatform == Device.iOS)
            {
                var keyInit = await InitKeyForiOS();
                if (!keyInit)
                {
                    ApplicationBase.Current.ShowToast(Resources.ErrorWhileKeyOpening, ToastPosition.Bottom);
                    return false;
                }
            }
            string validationMessage = ValidateInputData();
            if (!string.IsNullOrEmpty(validationMessage))
            {
                ApplicationBase.Current.ShowToast(validationMessage + " " + Resources.NotSpecifiedLower, ToastPosition.Bottom);
                return false;
            }

            // Validation only checks that the port is not blank, so the number is checked here
            // before the loading dialog is shown.
            int gatewayPort;
            if (!int.TryParse(GatewayPort, out gatewayPort))
            {
                ApplicationBase.Current.ShowToast(Resources.SecureGatewayPort, ToastPosition.Bottom);
                return false;
            }
            var loading = UserDialogs.Instance.Loading(Resources.EstablishingSecureConnection);
            // A saved key is passed by its name, otherwise the in-memory Key object is passed; the
            // loading dialog is handed to the call and is hidden here whatever the result.
            var securityResult = UseSavedKey
                ? await SignatureManager.SecurityConnect(KeyName, CertificationCenter, Title, GatewayAddress, gatewayPort, loading)
                : await SignatureManager.SecurityConnect(Key, CertificationCenter, Title, GatewayAddress, gatewayPort, loading, true);
            loading.Hide();
            if (!securityResult.Success)
            {
                UserDialogs.Instance.Alert(securityResult.Error);
                return false;
            }

            var route = String.Empty;
            if (!String.IsNullOrEmpty(WebServiceUrl))
            {
                var uriWebService = new UriBuilder(WebServiceUrl);
                route = uriWebService.Path + uriWebService.Query;
            }

            var webServiceUrls = Settings.Urls;
            // When editing, the matching element of the loaded list is reused, so changes made to
            // it are written back when the list is saved below; with no match, or for a new entry,
            // a fresh entry is created.
            var webServiceVM = _webServiceVM != null
                ? webServiceUrls.FirstOrDefault(u => u.FullWebServiceUrl == _webServiceVM.FullWebServiceUrl) ?? new UrlSettingsViewModel.WebServiceURLViewModel()
                : new UrlSettingsViewModel.WebServiceURLViewModel();

            webServiceVM.IsSecure = true;
            webServiceVM.Title = Title;
            webServiceVM.GatewayAddress = GatewayAddress;
            webServiceVM.GatewayPort = gatewayPort;
            webServiceVM.FullWebServiceUrl = $"http://localhost:{securityResult.LocalPort}{route}";
            webServiceVM.LocalPort = securityResult.LocalPort;
            webServiceVM.WebServiceUrl = WebServiceUrl;
            webServiceVM.UseHardwareKey = UseHardwareKey;
            webServiceVM.CertificationCenter = CertificationCenter;
          
            if (UseHardwareKey)
                webServiceVM.HardwareKey = (HardwareKey)Key;
            else
                webServiceVM.FileKeyName = KeyName;

            // CheckConnection returns the address that answered, or an empty string; on empty,
            // Connect fails without a message of its own.
            var validFullWebServiceUrl = await ConnectionHelper.CheckConnection(webServiceVM.FullWebServiceUrl, true, null);

            if (string.IsNullOrEmpty(validFullWebServiceUrl))
            {
                return false;
            }

            Settings.Url = webServiceVM.FullWebServiceUrl = validFullWebServiceUrl;

            UserDialogs.Instance.Toast(Resources.SuccessfullyConnected);
            // A new entry is handed to listeners of "UrlAdded" instead of being written here,
            // while an edited entry already sits inside webServiceUrls, so only the list needs
            // saving.
            if (IsNew)
            {
                MessagingCenter.Send(ApplicationBase.Current, "UrlAdded", webServiceVM);
            }
            else
            {
                Settings.Urls = webServiceUrls;
            }
            webServiceVM.IsCurrent = true;
            MessagingCenter.Send(ApplicationBase.Current, "UrlChanged", webServiceVM);

            return true;
        }

        /// <summary>
        /// The gateway fields are checked before the base checks, so the first missing field
        /// reported is the address, then the port, then the certification center and the key.
        /// </summary>
        protected override String ValidateInputData()
        {
            if (String.IsNullOrWhiteSpace(GatewayAddress))
            {
                return Resources.SecureGateway;
            }
            if (String.IsNullOrWhiteSpace(GatewayPort))
            {
                return Resources.SecureGatewayPort;
            }

            return base.ValidateInputData();
        }
    }
}
