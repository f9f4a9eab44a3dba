/*
 * Holds the sign-in screen's state: login and password, the alternative sign-in types, and the
 * layout values the page binds to. Every sign-in path first calls TryEstablishSecureConnect, which
 * sets IsSigningIn and opens the secure gateway when the address in use needs one. Password
 * sign-in goes through LoginHelper.Login. QR, Google and OAuth2 tokens go through
 * loginAlternative, which sends the completion message itself only if LoginHelper raised
 * LoginedAlternative during the call. Keyboard and orientation changes recompute the logo height
 * and the vertical alignment.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Common.CoreStandard.Helpers;
using Common.CoreStandard.Interfaces;
using Common.CoreStandard.View;
using Common.CoreStandard.WebService;
using Xamarin.Forms;
using AppResources = Common.CoreStandard.Properties.Resources;

namespace Common.CoreStandard.ViewModel
{
    /// <summary>
    /// Sign-in by login and password and the alternative ways the application allows. A successful sign-in sends
    /// "AuthenticationComplete"; the AuthenticationPage then opens the main page.
    /// </summary>
    public class AuthenticationViewModel : BaseViewModel
    {
        /// <summary>
        /// Zero size, used to hide a grid row or column.
        /// </summary>
        private static readonly GridLength Collapsed = new GridLength(0);

        private string _userLogin;
        private string _password;
        /// <summary>
        /// Remember-me starts on and is passed to LoginHelper.Login.
        /// </summary>
        private bool _isRememberUser = true;
        private bool _isKeyboardVisible;
        private DeviceOrientation _orientation;
        /// <summary>
        /// Read once at construction; falls back to Color.Default when there is no current
        /// application.
        /// </summary>
        private Color _authButtonColor = ApplicationBase.Current?.MainAppColor ?? Color.Default;
        private string _authenticationStatus;
        private string _logoImage;
        /// <summary>
        /// 120 is the logo row's height outside the compact layout; updateLayout restores the same
        /// value.
        /// </summary>
        private GridLength _logoImageHeight = new GridLength(120);
        private LayoutOptions _verticalAlignment = LayoutOptions.CenterAndExpand;
        /// <summary>
        /// False when there is no current application.
        /// </summary>
        private bool _forgotPasswordVisible = ApplicationBase.Current?.AllowForgotPassword == true;
        private bool _alternativeAuthVisible;
        private bool _qrAuthVisible;
        /// <summary>
        /// All sign-in columns start hidden; SetAlternativeLoginTypes opens the allowed ones.
        /// </summary>
        private GridLength _smsAuthWidth = Collapsed;
        private GridLength _emailAuthWidth = Collapsed;
        private GridLength _googleAuthWidth = Collapsed;
        private GridLength _facebookAuthWidth = Collapsed;
        private GridLength _qrAuthWidth = Collapsed;
        private GridLength _signatureAuthWidth = Collapsed;
        private ICommand _authenticate;
        private ICommand _authenticateQr;
        private ICommand _forgotPassword;

        public string UserLogin
        {
            get { return _userLogin; }
            set { SetPropertyChanged(ref _userLogin, value); }
        }

        public string Password
        {
            get { return _password; }
            set { SetPropertyChanged(ref _password, value); }
        }

        public bool IsRememberUser
        {
            get { return _isRememberUser; }
            set { SetPropertyChanged(ref _isRememberUser, value); }
        }

        public bool IsKeyboardVisible
        {
            get { return _isKeyboardVisible; }
            set
            {
                // The layout is recomputed after every set, even when the value did not change.
                SetPropertyChanged(ref _isKeyboardVisible, value);
                updateLayout();
            }
        }

        public DeviceOrientation Orientation
        {
            get { return _orientation; }
            set
            {
                SetPropertyChanged(ref _orientation, value);
                // Both the keyboard and the orientation feed the same compact-layout rule.
                updateLayout();
            }
        }

        public Color AuthButtonColor
        {
            get { return _authButtonColor; }
            set { SetPropertyChanged(ref _authButtonColor, value); }
        }

        public string AuthenticationStatus
        {
            get { return _authenticationStatus; }
            set { SetPropertyChanged(ref _authenticationStatus, value); }
        }

        public string LogoImage
        {
            get { return _logoImage; }
            set { SetPropertyChanged(ref _logoImage, value); }
        }

        public GridLength LogoImageHeight
        {
            get { return _logoImageHeight; }
            set { SetPropertyChanged(ref _logoImageHeight, value); }
        }

        public LayoutOptions VerticalAlignment
        {
            get { return _verticalAlignment; }
            set { SetPropertyChanged(ref _verticalAlignment, value); }
        }

        public bool ForgotPasswordVisible
        {
            get { return _forgotPasswordVisible; }
            set { SetPropertyChanged(ref _forgotPasswordVisible, value); }
        }

        /// <summary>
        /// The row of the remember-me switch, which also holds the forgot-password link.
        /// </summary>
        public GridLength ForgotPasswordHeight => GridLength.Auto;

        public bool AlternativeAuthVisible
        {
            get { return _alternativeAuthVisible; }
            set { SetPropertyChanged(ref _alternativeAuthVisible, value); }
        }

        public bool QRAuthVisible
        {
            get { return _qrAuthVisible; }
            set { SetPropertyChanged(ref _qrAuthVisible, value); }
        }

        public GridLength SmsAuthWidth
        {
            get { return _smsAuthWidth; }
            set { SetPropertyChanged(ref _smsAuthWidth, value); }
        }

        public GridLength EmailAuthWidth
        {
            get { return _emailAuthWidth; }
            set { SetPropertyChanged(ref _emailAuthWidth, value); }
        }

        public GridLength GoogleAuthWidth
        {
            get { return _googleAuthWidth; }
            set { SetPropertyChanged(ref _googleAuthWidth, value); }
        }

        public GridLength FacebookAuthWidth
        {
            get { return _facebookAuthWidth; }
            set { SetPropertyChanged(ref _facebookAuthWidth, value); }
        }

        public GridLength QrAuthWidth
        {
            get { return _qrAuthWidth; }
            set { SetPropertyChanged(ref _qrAuthWidth, value); }
        }

        public GridLength SignatureAuthWidth
        {
            get { return _signatureAuthWidth; }
            set { SetPropertyChanged(ref _signatureAuthWidth, value); }
        }

        /// <summary>
        /// Set when the user starts a sign-in here, so the page opens the main page on "AuthenticationComplete" (and not
        /// on the sign-in the application makes by itself at start).
        /// </summary>
        internal bool IsSigningIn { get; set; }

        /// <summary>
        /// Each command is created on first read and then cached.
        /// </summary>
        public ICommand Authenticate => _authenticate ?? (_authenticate = new Command(authenticate));

        public ICommand AuthenticateQr => _authenticateQr ?? (_authenticateQr = new Command(async () =>
        {
            // Scan returns null when the scanner closes without a code; the empty check drops that
            // case.
            var qrData = await QrScanPage.Scan();
            if (!string.IsNullOrEmpty(qrData))
            {
                AuthenticateByQrWithScanner(qrData);
            }
        }));

        /// <summary>
        /// A forgotten password is replaced by a one-time password sent by e-mail.
        /// </summary>
        public ICommand ForgotPassword => _forgotPassword ?? (_forgotPassword = new Command(async () =>
        {
            // Set before the push, so the completion message from that flow is handled as a user
            // sign-in.
            IsSigningIn = true;
            await Application.Current.MainPage.Navigation.PushAsync(new AltLoginPage(false));
        }));

        /// <summary>
        /// Shows the sign-in types the application allows; the ones besides the QR code only when it supports
        /// alternative sign-in types.
        /// </summary>
        public Task SetAlternativeLoginTypes()
        {
            // Each column is Star when allowed and zero otherwise. Every type except QR also needs
            // IsAlternativeAuthTypesSupported. Example: alternative false, AllowSmsAuth true and
            // AllowQrAuth false give SmsAuthWidth 0, QrAuthWidth 0 and AlternativeAuthVisible
            // false.
            var application = ApplicationBase.Current;
            var alternative = application.IsAlternativeAuthTypesSupported;
            SmsAuthWidth = width(alternative && application.AllowSmsAuth);
            EmailAuthWidth = width(alternative && application.AllowEmailAuth);
            GoogleAuthWidth = width(alternative && application.AllowGoogleAuth);
            FacebookAuthWidth = width(alternative && application.AllowFacebookAuth);
            SignatureAuthWidth = width(alternative && application.AllowSignatureAuth);
            QrAuthWidth = width(application.AllowQrAuth);
            QRAuthVisible = application.AllowQrAuth;
            // && binds tighter than ||, so this reads: QR allowed, or alternative types supported
            // and at least one of them allowed.
            AlternativeAuthVisible = QRAuthVisible || alternative && (application.AllowSmsAuth || application.AllowEmailAuth
                || application.AllowGoogleAuth || application.AllowFacebookAuth || application.AllowSignatureAuth);
            // The work is synchronous, so an already completed task is returned.
            return Task.CompletedTask;
        }

        public void AuthenticateByQrWithScanner(string qrData)
        {
            loginAlternative(qrData, LoginType.Qr);
        }

        public void GoogleSignIn(string accessToken)
        {
            loginAlternative(accessToken, LoginType.Google);
        }

        /// <summary>
        /// Opens the provider's sign-in page; the access token it redirects with signs in.
        /// </summary>
        public async void LoginByOAuth2(LoginType loginType)
        {
            // A gateway failure ends the flow before the provider page opens.
            if (!await TryEstablishSecureConnect())
            {
                return;
            }

            var web = new WebView
            {
                Source = "https://www.facebook.com/dialog/oauth?client_id=YOUR_FACEBOOK_APP_ID&response_type=token&scope=email&redirect_uri=https://www.facebook.com/connect/login_success.html",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            var webPage = new ContentPage { Content = web };
            web.Navigating += async (sender, e) =>
            {
                // Only the redirect carrying a token or an error is intercepted; other navigations
                // inside the provider page go on.
                if (!e.Url.Contains("access_token=") && !e.Url.Contains("error="))
                {
                    return;
                }

                // Cancel stops the web view from loading the redirect.
                e.Cancel = true;
                await webPage.Navigation.PopAsync();
                // The parameters follow '#'. If there is none, IndexOf gives -1, so +1 gives 0 and
                // the whole URL is split. Example: "…#access_token=abc&expires_in=60" gives
                // ["access_token=abc", "expires_in=60"], and the token is "abc".
                var parameters = e.Url.Substring(e.Url.IndexOf('#') + 1).Split('&');
                var token = Array.Find(parameters, parameter => parameter.StartsWith("access_token="));
                // An error redirect has no access_token parameter, so the page only closes.
                if (token != null)
                {
                    loginAlternative(token.Substring("access_token=".Length), loginType);
                }
            };

            await Application.Current.MainPage.Navigation.PushAsync(webPage);
        }

        /// <summary>
        /// Opens the secure gateway when the address in use goes through one; false when it cannot be opened.
        /// </summary>
        public async Task<bool> TryEstablishSecureConnect()
        {
            // Set even for plain addresses and even if the gateway then fails.
            IsSigningIn = true;
            if (!Settings.WebServiceURL.IsSecure)
            {
                return true;
            }

            // A non-empty string from EstablishSecureConnection counts as success.
            return !string.IsNullOrEmpty(await ConnectionHelper.EstablishSecureConnection(Settings.Url));
        }

        private async void authenticate()
        {
            // Taps during a running sign-in are ignored.
            if (IsBusy)
            {
                return;
            }

            // The login may not be blank or whitespace, but a whitespace-only password passes.
            // When both are missing, the toast names the login.
            if (string.IsNullOrWhiteSpace(UserLogin) || string.IsNullOrEmpty(Password))
            {
                var missing = string.IsNullOrWhiteSpace(UserLogin) ? AppResources.UserLogin : AppResources.UserPassword;
                ApplicationBase.Current.ShowToast($"{missing} {AppResources.NotSpecifiedLower}");
                return;
            }

            if (!await TryEstablishSecureConnect())
            {
                return;
            }

            // Busy is disposed at the end of the block, also when Login throws.
            using (new Busy(this))
            {
                AuthenticationStatus = AppResources.SigningIn;
                // The login is trimmed; the password is sent as typed.
                var loginInfo = await LoginHelper.Login(UserLogin.Trim(), Password, IsRememberUser);
                AuthenticationStatus = null;
                // A null result, or a failure without a reason, shows nothing.
                if (loginInfo != null && !loginInfo.Success && !string.IsNullOrEmpty(loginInfo.FailReason))
                {
                    ApplicationBase.Current.ShowToast(loginInfo.FailReason);
                }
            }
        }

        private async void loginAlternative(string authData, LoginType loginType)
        {
            // A running sign-in or a failed gateway ends the call without a message.
            if (IsBusy || !await TryEstablishSecureConnect())
            {
                return;
            }

            var signedIn = false;
            // A local handler records whether LoginHelper raised LoginedAlternative during this
            // call.
            EventHandler<EventArgs> loginedHandler = (sender, e) => signedIn = true;
            LoginHelper.LoginedAlternative += loginedHandler;
            using (new Busy(this))
            {
                AuthenticationStatus = AppResources.SigningIn;
                await LoginHelper.LoginAlternative(authData, (int)loginType);
                AuthenticationStatus = null;
            }

            // Detached once the call has returned, so the handler does not count later sign-ins.
            LoginHelper.LoginedAlternative -= loginedHandler;
            if (signedIn)
            {
                MessagingCenter.Send(ApplicationBase.Current, "AuthenticationComplete");
            }
        }

        private void updateLayout()
        {
            // && binds tighter than ||: the layout is compact when the keyboard is up, or on a
            // phone in landscape. Example: a tablet in landscape without the keyboard is not
            // compact, so the logo is 120 high and the content centred.
            var compact = IsKeyboardVisible || Orientation == DeviceOrientation.Landscape && Device.Idiom == TargetIdiom.Phone;
            LogoImageHeight = compact ? Collapsed : new GridLength(120);
            VerticalAlignment = compact ? LayoutOptions.Start : LayoutOptions.CenterAndExpand;
        }

        private static GridLength width(bool isAllowed)
        {
            // Star columns share the free width equally among the shown buttons.
            return isAllowed ? GridLength.Star : Collapsed;
        }
    }
}
