/*
 * Code-behind for the login screen. It builds the remember-me and forgot-password row in code,
 * binds it to the view model, and routes each alternative sign-in tap to the view model or to a
 * new page. On UWP, when scanner QR login is allowed, it buffers characters sent by the keyboard
 * listener and submits them as a QR code when a newline arrives. For Google it opens the
 * authorization page in a WebView, catches the redirect, exchanges the code for an access token
 * and hands the token to the view model.
 */
using Common.CoreStandard.Controls;
using Common.CoreStandard.Helpers;
using Common.CoreStandard.Interfaces;
using Common.CoreStandard.Properties;
using Common.CoreStandard.Tools;
using Common.CoreStandard.ViewModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Syncfusion.XForms.Buttons;
using System;
using System.Linq;
using System.Net.Http;
using Xamarin.Forms;

namespace Common.CoreStandard.View
{
    public partial class LoginPage : LoginPageXaml
    {
        /// <summary>
        /// Characters received from the keyboard listener since the last newline or reset; cleared
        /// on submit or when a text entry has focus.
        /// </summary>
        string _authenticationQr = string.Empty;
        public LoginPage(AuthenticationViewModel viewModel)
          : base(viewModel)
        {
            InitializeComponent();
        }

        /// <summary>
        /// Resolved through DependencyService on every access rather than stored once.
        /// </summary>
        ISDKVersionProvider _sdkVersionProvider => DependencyService.Get<ISDKVersionProvider>();

        protected override void OnAppearing()
        {
            // The row is rebuilt on each appearance; the method clears the layout first, so
            // repeated calls do not stack controls.
            renderRememberMeLayout();

            // Blocks until the alternative login types are set, so they are in place before the
            // scanner subscription below.
            AsyncHelpers.RunSync(async () =>
            {
                await ViewModel.SetAlternativeLoginTypes();
                return;
            });

            // Scanner input is only wired on UWP with AllowQrAuthWithScanner enabled; on other
            // platforms the method ends here.
            if (Device.RuntimePlatform != Device.UWP ||
                !ApplicationBase.Current.AllowQrAuthWithScanner)
            {
                return;
            }

            // Unsubscribing first keeps one handler even when the page appears more than once.
            MessagingCenter.Unsubscribe<IKeyboardListener, char>(this, Messages.KeyboardListener);
            MessagingCenter.Subscribe<IKeyboardListener, char>(this, Messages.KeyboardListener, (sender, args) =>
            {
                // Keystrokes typed into the login or password fields are ordinary typing, so the
                // partial QR buffer is thrown away.
                if (LoginEntry.IsFocused || PasswordEntry.IsFocused)
                {
                    _authenticationQr = string.Empty;
                    return;
                }

                // Every character except newline is appended. For example 'A', 'B', '\n' builds
                // "AB", and the newline submits it.
                if (args != '\n')
                {
                    _authenticationQr += args;
                    return;
                }

                // A newline with nothing buffered (or only whitespace) is ignored, and the buffer
                // is left as is.
                if (string.IsNullOrWhiteSpace(_authenticationQr))
                {
                    return;
                }

                ViewModel.AuthenticateByQrWithScanner(_authenticationQr);
                _authenticationQr = string.Empty;

            }, null);
        }

        protected override void OnDisappearing()
        {
            // Stops the page from collecting keystrokes while it is not shown.
            MessagingCenter.Unsubscribe<IKeyboardListener, char>(this, Messages.KeyboardListener);
        }

        protected override void OnOrientationChanged(DeviceOrientation orientation)
        {
            base.OnOrientationChanged(orientation);
            // Keeps the view model's Orientation in step with the device after the base handling
            // runs.
            ViewModel.Orientation = orientation;
        }

        void onFieldFocused(object sender, FocusEventArgs e) => ViewModel.IsKeyboardVisible = true;

        void onFieldUnfocused(object sender, FocusEventArgs e) => ViewModel.IsKeyboardVisible = false;

        /// <summary>
        /// Enter on the login field moves focus to the password field; Enter on the password field
        /// runs the Authenticate command. An empty or whitespace entry does neither.
        /// </summary>
        void onEntryCompleted(object sender, EventArgs e)
        {
            var currentEntry = (Entry)sender;

            if (string.IsNullOrWhiteSpace(currentEntry.Text))
            {
                return;
            }

            if (currentEntry == LoginEntry)
            {
                PasswordEntry.Focus();
            }

            if (currentEntry == PasswordEntry)
            {
                ViewModel.Authenticate.Execute(null);
            }
        }

        void onAuthBySmsTapped(object sender, EventArgs e) => authByTempPass(true);

        void onAuthByEmailTapped(object sender, EventArgs e) => authByTempPass(false);

        /// <summary>
        /// Opens the temporary-password page only when the secure connection succeeds; isSms picks
        /// SMS (true) or email (false).
        /// </summary>
        async void authByTempPass(bool isSms)
        {
            if (await ViewModel.TryEstablishSecureConnect())
            {
                await Navigation.PushAsync(new AltLoginPage(isSms));
            }
        }

        /// <summary>
        /// Runs only after a secure connection is established, then shows Google's OAuth2
        /// authorization page and waits for the redirect in the Navigating handler.
        /// </summary>
        async void onAuthByGoogleTapped(object sender, EventArgs e)
        {
            if (!await ViewModel.TryEstablishSecureConnect())
            {
                return;
            }

            var url = $"https://accounts.google.com/o/oauth2/v2/auth?response_type=code&scope=email&redirect_uri=com.googleusercontent.apps.YOUR_GOOGLE_CLIENT_ID:/oauth2redirect&client_id=YOUR_GOOGLE_CLIENT_ID.apps.googleusercontent.com";
            var web = new WebView
            {
                Source = url
            };

            // Inspects every URL the WebView is about to load, looking for the error or the
            // authorization code in the redirect.
            web.Navigating += new EventHandler<WebNavigatingEventArgs>(async (s, ev) =>
            {
                var code = string.Empty;
                if (ev.Url.Contains("error=access_denied"))
                {
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        // On Android the navigation is cancelled so the WebView does not try to
                        // load the redirect URL itself.
                        ev.Cancel = true;
                    }

                    // A denied consent closes the WebView page and no code is taken.
                    await Navigation.PopAsync();
                }
                if (ev.Url.Contains("code="))
                {
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        ev.Cancel = true;
                    }

                    await Navigation.PopAsync();
                    var parts = ev.Url.Split('&');
                    // The URL is split on '&' and the value after the first '=' of the first piece
                    // containing "code=" is kept. For example
                    // "…/oauth2redirect?code=4abc&scope=email" gives "4abc".
                    code = parts.FirstOrDefault(st => st.Contains("code=")).Split('=')[1];
                }

                if (!string.IsNullOrEmpty(code))
                {
                    // Exchanges the authorization code for tokens by POSTing with an empty body
                    // and all parameters in the query string.
                    var tokenUrl = $"{Settings.GoogleTokenUrl}?code={code}&redirect_uri=com.googleusercontent.apps.YOUR_GOOGLE_CLIENT_ID:/oauth2redirect&client_id=YOUR_GOOGLE_CLIENT_ID.apps.googleusercontent.com&grant_type=authorization_code";
                    var client = new HttpClient();
                    var resultContent = await client.PostAsync(tokenUrl, null);
                    var response = await resultContent.Content.ReadAsStringAsync();
                    var json = JsonConvert.DeserializeObject<JObject>(response);
                    // Only access_token is read from the JSON reply and passed to GoogleSignIn.
                    var accessToken = json.Value<string>("access_token");
                    ViewModel.GoogleSignIn(accessToken);
                }
            });

            web.MinimumWidthRequest = 200;
            web.MinimumHeightRequest = 200;
            web.HorizontalOptions = LayoutOptions.FillAndExpand;
            web.VerticalOptions = LayoutOptions.FillAndExpand;

            var webPage = new ContentPage();
            // On Android the WebView is the page content itself; on other platforms it is wrapped
            // in a StackLayout inside a ScrollView.
            if (Device.RuntimePlatform == Device.Android)
            {
                webPage.Content = web;
            }
            else
            {
                var scrollView = new ScrollView();
                var containerStack = new StackLayout
                {
                    Children =
                    {
                        web
                    },
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };

                scrollView.Content = containerStack;
                webPage.Content = scrollView;
            }
            await Navigation.PushAsync(webPage);
        }

        void onAuthByFacebookTapped(object sender, EventArgs e)
        {
            // Facebook login is handed straight to the view model, with no connection check in
            // this page.
            ViewModel.LoginByOAuth2(LoginType.Facebook);
        }

        async void onAuthBySignatureTapped(object sender, EventArgs e)
        {
            if (await ViewModel.TryEstablishSecureConnect())
            {
                await Navigation.PushAsync(new SignatureLoginPage());
            }
        }

        async void onAuthByMobileIDTapped(object sender, EventArgs e)
        {
            // Mobile ID opens its page directly, without calling TryEstablishSecureConnect first.
            await Navigation.PushAsync(new MobileIDPage());
        }

        void renderRememberMeLayout()
        {
            RememberMeLayout.Children.Clear();

            // Android KitKat gets a Switch with a separate label; every other platform or version
            // gets a Syncfusion checkbox with the text built in.
            if (Device.RuntimePlatform == Device.Android
                && _sdkVersionProvider.IsKitkat)
            {
                var switcher = new Switch();
                // Bindings use property names only, so they resolve against the page's binding
                // context: enabled while not busy, toggled state two-way with IsRememberUser.
                switcher.SetBinding(IsEnabledProperty, nameof(ViewModel.IsNotBusy));
                switcher.SetBinding(Switch.IsToggledProperty, nameof(ViewModel.IsRememberUser));

                var remindMeLabel = new Label
                {
                    Text = Properties.Resources.RememberMe,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.Center
                };

                RememberMeLayout.Children.Add(switcher);
                RememberMeLayout.Children.Add(remindMeLabel);
            }
            else
            {
                var checkbox = new SfCheckBox
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = 14,
                    CornerRadius = 4,
                    Text = Properties.Resources.RememberMe
                };

                checkbox.SetBinding(IsEnabledProperty, nameof(ViewModel.IsNotBusy));
                checkbox.SetBinding(SfCheckBox.IsCheckedProperty, nameof(ViewModel.IsRememberUser));

                RememberMeLayout.Children.Add(checkbox);
            }

            var forgotPasswordLabel = new Label
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                Text = Properties.Resources.ForgotPasswordQuestion,
                FontSize = 14
            };
            // Visibility, colour and tap command all come from the view model, so the label hides
            // or changes without touching this code.
            forgotPasswordLabel.SetBinding(IsVisibleProperty, nameof(ViewModel.ForgotPasswordVisible));
            forgotPasswordLabel.SetBinding(Label.TextColorProperty, nameof(ViewModel.AuthButtonColor));
            var forgotPasswordTapRecognizer = new TapGestureRecognizer();
            forgotPasswordTapRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, nameof(ViewModel.ForgotPassword));
            forgotPasswordLabel.GestureRecognizers.Add(forgotPasswordTapRecognizer);

            RememberMeLayout.Children.Add(forgotPasswordLabel);
        }
    }
}
