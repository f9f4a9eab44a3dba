/*
 * Base Xamarin.Forms application for the apps. Construction records network reachability,
 * subscribes to connectivity changes, sets the resource culture and shows the welcome page. It
 * then tries to sign in again from the current session or secure storage, without waiting.
 * Lifecycle overrides keep IsActive current and open a main page that was deferred through
 * PendingToOpenMainPage. Notification payloads are held in one field until the user is
 * authenticated, then broadcast through MessagingCenter. Links whose scheme is AutoConfigUrlPrefix
 * are rewritten to http or https, checked and stored as the connection in use. Subclasses supply
 * AppId and GotoMainPage and override the feature flags.
 */
using System;
using System.Globalization;
using Acr.UserDialogs;
using Common.CoreStandard.Helpers;
using Common.CoreStandard.Interfaces;
using Common.CoreStandard.Repository;
using Common.CoreStandard.View;
using Common.CoreStandard.ViewModel;
using Common.CoreStandard.WebService;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Common.CoreStandard
{
    /// <summary>
    /// Base of the apps' App classes. The constructor runs Initialize, shows the registration flow and then signs in again
    /// with the remembered account, opening the main page on success.
    /// </summary>
    public abstract class ApplicationBase : Application
    {
        /// <summary>
        /// Holds only the latest payload that arrived while signed out; a second one before
        /// ProcessPendingPayload replaces the first.
        /// </summary>
        NotificationPayload _pendingPayload;

        /// <summary>
        /// Initialize runs first so that reachability and Resources.Culture are set before
        /// WelcomeStartPage is built. resumeSession is async void, so the constructor returns
        /// before the sign-in attempt ends and the welcome page stays up until it succeeds.
        /// </summary>
        protected ApplicationBase()
        {
            Initialize();
            StartRegistrationFlow();
            resumeSession();
        }

        /// <summary>
        /// The explicit cast throws InvalidCastException if the running Application is not an
        /// ApplicationBase.
        /// </summary>
        public new static ApplicationBase Current => (ApplicationBase)Application.Current;

        /// <summary>
        /// True for every NetworkAccess value except None, so a local-only network also counts as
        /// reachable.
        /// </summary>
        public static bool IsNetworkReachable { get; private set; }

        /// <summary>
        /// Reachability for synchronisation: full internet access, not only a local network.
        /// </summary>
        public static bool IsConstrainedNetworkReachable { get; private set; }

        /// <summary>
        /// AppName and NotificationReceiverAppId fall back to this value unless overridden.
        /// </summary>
        public abstract string AppId { get; }

        public virtual string AppName => AppId;

        public virtual string NotificationReceiverAppId => AppId;

        public virtual string MainAppColorHex => "#1976D2";

        /// <summary>
        /// Parses MainAppColorHex on every read, so an override of the hex string alone is enough
        /// to change the colour.
        /// </summary>
        public virtual Color MainAppColor => Color.FromHex(MainAppColorHex);

        public virtual string ConfirmHexColorHex => MainAppColorHex;

        public virtual Color CancelColor => Color.FromHex("#D32F2F");

        public virtual bool IsTablet => Device.Idiom == TargetIdiom.Tablet;

        public virtual string DefaultUrl => null;

        public virtual string DefaultCulture => "en";

        public virtual string AutoConfigUrlPrefix => null;

        public virtual string AddConnectionIcon => "add_toolbar.png";

        public virtual string AddSecureConnectionIcon => "add_security_toolbar.png";

        public virtual string SelectedIcon => "check.png";

        public virtual bool PushNotificationsEnabled => false;

        public virtual bool UseNativeHttpClient => false;

        public virtual bool ShowAddUrlButton => true;

        public virtual bool ShowAddSecureConnection => false;

        public virtual bool ShowUrlTransferButton => false;

        public virtual bool ShowInsecureSSLHanderCheckBox => false;

        public virtual bool AllowSmsAuth => false;

        public virtual bool AllowEmailAuth => false;

        public virtual bool AllowGoogleAuth => false;

        public virtual bool AllowFacebookAuth => false;

        public virtual bool AllowSignatureAuth => false;

        public virtual bool AllowQrAuth => false;

        public virtual bool AllowQrAuthWithScanner => false;

        public virtual bool IsAlternativeAuthTypesSupported => false;

        public virtual bool AllowForgotPassword => false;

        /// <summary>
        /// Lets a remembered account sign in without a network; it works offline until the network returns.
        /// </summary>
        public virtual bool AllowOffline => false;

        public virtual bool IgnoreGlobalVersionCheck => false;

        /// <summary>
        /// False until OnStart, false again after OnSleep, true after OnResume.
        /// </summary>
        public bool IsActive { get; protected set; }

        /// <summary>
        /// Set by GotoMainPage while the app is not active; the main page then opens on start or resume.
        /// </summary>
        public bool PendingToOpenMainPage { get; set; }

        public event EventHandler OnResumeEvent;

        /// <summary>
        /// The handler is removed before it is added, so calling Initialize again leaves one
        /// subscription; with two, each change would send NetworkReachableChanged twice.
        /// </summary>
        protected virtual void Initialize()
        {
            setReachability(Connectivity.NetworkAccess);
            Connectivity.ConnectivityChanged -= onConnectivityChanged;
            Connectivity.ConnectivityChanged += onConnectivityChanged;
            Common.CoreStandard.Properties.Resources.Culture = new CultureInfo(Settings.Culture);
        }

        public virtual void StartRegistrationFlow()
        {
            // Replaces the whole MainPage, so any navigation stack that was open is dropped.
            MainPage = new NavigationPage(new WelcomeStartPage());
        }

        /// <summary>
        /// Called on the main thread after a successful resumed sign-in, and from
        /// openPendingMainPage on start or resume.
        /// </summary>
        public abstract void GotoMainPage();

        public virtual void InitGoogleAnalytics()
        {
        }

        protected override void OnStart()
        {
            IsActive = true;
            openPendingMainPage();
        }

        protected override void OnSleep()
        {
            IsActive = false;
        }

        protected override void OnResume()
        {
            IsActive = true;
            openPendingMainPage();
            // Raised after any pending main page has been opened.
            OnResumeEvent?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// A payload that arrives before sign-in is kept until ProcessPendingPayload.
        /// </summary>
        public void OnIncomingPayload(NotificationPayload payload)
        {
            // While signed out the payload is only stored; nothing is sent.
            if (!Settings.IsAutenticated)
            {
                _pendingPayload = payload;
                return;
            }

            MessagingCenter.Send(this, "IncomingPayloadReceived", payload);
        }

        public void ProcessPendingPayload()
        {
            // A still-signed-out user leaves the payload in place, so a later call after sign-in
            // can deliver it.
            if (_pendingPayload == null || !Settings.IsAutenticated)
                return;

            var payload = _pendingPayload;
            // The field is cleared before sending, so a handler that calls ProcessPendingPayload
            // again does not send the same payload twice.
            _pendingPayload = null;
            MessagingCenter.Send(this, "IncomingPayloadReceived", payload);
        }

        public void ClearAllCaches()
        {
            UserRepository.ClearCache();
        }

        public void ShowToast(string message, ToastPosition position = ToastPosition.Bottom)
        {
            UserDialogs.Instance.Toast(new ToastConfig(message));
        }

        /// <summary>
        /// An auto-config link (AutoConfigUrlPrefix://host/path for http, AutoConfigUrlPrefix + "s" for https) saves the address
        /// as the one in use once it answers; a signed-out app then shows its sign-in.
        /// </summary>
        protected override async void OnAppLinkRequestReceived(Uri uri)
        {
            // && binds tighter than ||, so this returns when there is no prefix, or when the
            // scheme is neither the prefix nor the prefix plus "s".
            if (AutoConfigUrlPrefix == null || uri.Scheme != AutoConfigUrlPrefix && uri.Scheme != AutoConfigUrlPrefix + "s")
                return;

            var url = (uri.Scheme == AutoConfigUrlPrefix ? "http" : "https") + uri.OriginalString.Substring(uri.Scheme.Length);
            // A null or empty result stores nothing and shows no toast.
            var fullUrl = await ConnectionHelper.CheckConnection(url, true);
            if (string.IsNullOrEmpty(fullUrl))
                return;

            // The host becomes the title, the rewritten URL is saved as entered, and the URL
            // returned by the check is saved as the full one.
            UrlSettingsViewModel.Store(new UrlSettingsViewModel.WebServiceURLViewModel { Title = uri.Host, WebServiceUrl = url, FullWebServiceUrl = fullUrl });
            ShowToast(Common.CoreStandard.Properties.Resources.SuccessfullyConnected);
            // A signed-in user stays on the current page; only a signed-out app is sent back to
            // the start of registration.
            if (!Settings.IsAutenticated)
                StartRegistrationFlow();
        }

        void openPendingMainPage()
        {
            // Does nothing unless GotoMainPage was deferred while the app was inactive.
            if (!PendingToOpenMainPage)
                return;

            // The flag is cleared before GotoMainPage runs, so a start and a resume in quick
            // succession open the main page only once.
            PendingToOpenMainPage = false;
            GotoMainPage();
        }

        async void resumeSession()
        {
            // A null result, or one without Success, leaves the welcome page from
            // StartRegistrationFlow in place.
            var loginInfo = await LoginHelper.TryLoginFromCurrentSessionOrSecureStorage();
            if (loginInfo != null && loginInfo.Success)
                Device.BeginInvokeOnMainThread(GotoMainPage);
        }

        /// <summary>
        /// Only IsNetworkReachable is compared. Going from Local to Internet changes
        /// IsConstrainedNetworkReachable but sends no NetworkReachableChanged message.
        /// </summary>
        static void onConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            var wasReachable = IsNetworkReachable;
            setReachability(e.NetworkAccess);
            var isReachable = IsNetworkReachable;
            if (isReachable != wasReachable)
                Device.BeginInvokeOnMainThread(() => MessagingCenter.Send(Current, "NetworkReachableChanged", isReachable));
        }

        /// <summary>
        /// Example: Internet sets both flags true; Local sets the first true and the second false;
        /// None sets both false.
        /// </summary>
        static void setReachability(NetworkAccess access)
        {
            IsNetworkReachable = access != NetworkAccess.None;
            IsConstrainedNetworkReachable = access == NetworkAccess.Internet;
        }
    }
}
