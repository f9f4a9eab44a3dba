/*
 * Configures the SmartManager application on top of ApplicationBase: fixed overrides set feature
 * switches, the default server and the culture, while Initialize builds the colour resources,
 * registers services and subscribes to messaging-center channels. After the AuthenticationComplete
 * message, properties are loaded for both the Belralio part and the common layer, GlSign is
 * fetched and a SignalR connection is opened. SignalR messages become NotificationPayload objects
 * passed to Current.OnIncomingPayload on the UI thread. Payloads arriving as
 * IncomingPayloadReceived go through onNotificationReceived, which raises PushNotificationReceived
 * at once or after the user confirms. StartRegistrationFlow and GotoMainPage choose the root page
 * before and after sign-in.
 */
using EUSignStandardCommon.Helpers;
using FormioEngineStandard;
using Newtonsoft.Json;
using SignalR.Core.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using Common.CoreStandard.Interfaces;
using Common.CoreStandard;
using System.Globalization;
using SignalR.Core.Services;
using Common.CoreStandard.WebService;
using Acr.UserDialogs;
using Xamarin.Forms;
using SmartManager.View;
using SmartManager.View.Customizations;
using SmartManager.Enums;
using SmartManager.Repository;
using SmartManager.Tools;
using Common.CoreStandard.Converters;
using Common.CoreStandard.Helpers;
using Common.CoreStandard.Properties;
using Common.CoreStandard.Repository;
using System.Threading.Tasks;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
 
namespace SmartManager
{
    public class App : ApplicationBase
    {
        public override string AppId => "SMARTMANAGER";

        public override string MainAppColorHex => "#234A8D";

        public override bool PushNotificationsEnabled => true;

        public override bool UseNativeHttpClient => true;

        public override bool ShowAddUrlButton => false;

        public override bool ShowAddSecureConnection => true;

        public override string AddConnectionIcon => "sm_plus_toolbar.png";

        public override string AddSecureConnectionIcon => "sm_add_security.png";

        public override bool AllowSmsAuth => true;

        public override bool AllowEmailAuth => true;

        public override bool AllowGoogleAuth => true;

        public override bool AllowFacebookAuth => false;

        public override bool AllowSignatureAuth => true;

        public override bool IsAlternativeAuthTypesSupported => true;

        public override bool AllowForgotPassword => true;

        public override bool AllowOffline => true;

        /// <summary>
        /// Read from preferences under DEFAULTURLKEY on each access, so a saved override takes
        /// effect without restarting; without one, the built-in address is returned.
        /// </summary>
        public override string DefaultUrl => Xamarin.Essentials.Preferences.Get("DEFAULTURLKEY", "https://demo-server.example/wsdemo/ws/webservice.asmx");

        public static string DemoUser => "demo1";

        public static string DemoPassword => "demo1";

        /// <summary>
        /// Evaluated on each read, so it follows the device's current UI language as a two-letter
        /// code such as "en".
        /// </summary>
        public override string DefaultCulture => CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;

        public override string AutoConfigUrlPrefix => "smartmanager.2020.itconfig";
        

        public static Theme AppTheme { get; set; }

        /// <summary>
        /// Carries the notification's payload dictionary; action-type notifications with text raise
        /// it only after the user confirms the prompt.
        /// </summary>
        public event EventHandler<PushNotificationEventArgs> PushNotificationReceived;

        /// <summary>
        /// Raised only when the network becomes reachable while the user is already authenticated.
        /// </summary>
        public event EventHandler<EventArgs> OnGoOnline;

        /// <summary>
        /// Fired through a handler attached to PropertiesLoaded in the AuthenticationComplete
        /// subscription; GotoMainPage removes all its subscribers.
        /// </summary>
        public event EventHandler<EventArgs> AuthenticationCompleted;

        /// <summary>
        /// Raised by LoadProperties with a null sender, whether or not the server returned
        /// properties.
        /// </summary>
        public event EventHandler<EventArgs> PropertiesLoaded;

        public override string SelectedIcon => "selected.png";

        protected override void Initialize()
        {
            // Replaces Resources with a fresh dictionary of colour keys before base initialisation
            // and service registration run.
            setGlobalResources();
            base.Initialize();
            // Maps requests for the common AuthenticationViewModel to this app's subclass, so
            // DependencyService lookups of the base type get the SmartManager version.
            DependencyService.Register<Common.CoreStandard.ViewModel.AuthenticationViewModel, ViewModel.AuthenticationViewModel>();
            Belralio.App.RegisterFactories();
            MessagingCenter.Subscribe<ApplicationBase>(this, "AuthenticationComplete", async @base =>
            {
                // The Belralio entries of the menu (feed, chats, profile) read the channel as the Belralio app sets it.
                Belralio.Settings.Properties = await Belralio.Repository.PropertiesRepository.LoadProperties();
                Belralio.Settings.CurrentChannel = Belralio.Settings.Properties?.AvailableChannels?.FirstOrDefault();
                // Attached before LoadProperties runs, so the PropertiesLoaded raised there is
                // forwarded as AuthenticationCompleted.
                PropertiesLoaded += (o, eventArgs) => AuthenticationCompleted?.Invoke(this, EventArgs.Empty);
                await LoadProperties();
                // Fetched only once properties have loaded, and before SignalR connects.
                Common.CoreStandard.Helpers.Settings.GlSign = await GlSignRepository.GetGlSign();
                // Not awaited; initializeSignalR is async void and handles its own exceptions.
                initializeSignalR();
            });

            // The stored culture name is applied to each of the five resource classes, so strings
            // from all libraries share one language; an unknown name makes the CultureInfo
            // constructor throw.
            CultureInfo culture = new CultureInfo(Common.CoreStandard.Helpers.Settings.Culture);
            Common.CoreStandard.Properties.Resources.Culture = culture;
            SmartManager.Properties.Resources.Culture = culture;
            EUSignStandardCommon.Properties.Resources.Culture = culture;
            FormioEngineStandard.Properties.Resources.Culture = culture;
            Belralio.Resources.BelralioResources.Culture = culture;
            MessagingCenter.Subscribe<ApplicationBase,NotificationPayload>(this, "IncomingPayloadReceived",(sender, payload) =>
            {
                onNotificationReceived(payload);
            });

            MessagingCenter.Subscribe<ApplicationBase, bool>(this, "NetworkReachableChanged", async (sender, isNetworkReachable) =>
            {
                if (isNetworkReachable)
                {
                    // A signed-in app reloads its data; a signed-out one retries login, whose
                    // success reloads it through AuthenticationComplete.
                    if (!Common.CoreStandard.Helpers.Settings.IsAutenticated)
                        await LoginHelper.TryLoginFromCurrentSessionOrSecureStorage();
                    else
                        OnGoOnline?.Invoke(this, EventArgs.Empty);
                }
            });

            EUSettings.UsePopupPage = false;

            // On Android the window resizes when the soft keyboard opens, rather than panning.
            Xamarin.Forms.PlatformConfiguration.AndroidSpecific.Application.UseWindowSoftInputModeAdjust(Current.On<Xamarin.Forms.PlatformConfiguration.Android>(), WindowSoftInputModeAdjust.Resize);
        }

        /// <summary>
        /// Stores server properties only when a non-null object comes back, yet always marks them
        /// loaded and raises PropertiesLoaded, so waiting handlers such as the
        /// AuthenticationCompleted forwarder still run.
        /// </summary>
        public async Task LoadProperties()
        {
            Common.CoreStandard.Model.Properties properties = await PropertiesRepository.GetProperties();
            if (properties != null)
            {
                Common.CoreStandard.Helpers.Settings.Properties = properties;
                // DocumentFilter is shared through GetInstance; its HelperExec takes the
                // ExistsHelper value of the latest properties.
                DocumentFilter.GetInstance().HelperExec = properties.ExistsHelper;
            }
            Common.CoreStandard.Helpers.Settings.IsPropertiesLoaded = true;
            PropertiesLoaded?.Invoke(null, EventArgs.Empty);
        }

        /// <summary>
        /// On first start it shows WelcomePage and records the device language as the culture. Once
        /// the first project connects, the flag is cleared and the method re-enters, this time
        /// reaching the authentication page.
        /// </summary>
        public override void StartRegistrationFlow()
        {
            if (Helpers.Settings.IsFirstStart)
            {
                Common.CoreStandard.Helpers.Settings.Culture = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
                var tutorialPage = new WelcomePage();
				 tutorialPage.FirstProjectConnected += (sender, args) =>
                {
                    Helpers.Settings.IsFirstStart = false;
                    StartRegistrationFlow();
                };
                MainPage = new NavigationPage(tutorialPage);
                // Returning here keeps the authentication page from replacing the welcome page.
                return;
            }
            var authenticationPage = new AuthenticationPage
            {
                BarBackgroundColor = Color.Transparent,
                UnselectedTabColor = Color.DarkGray,
                SelectedTabColor = MainAppColor
            };
			MainPage = authenticationPage.WithinNavigationPage(false);
        }

        /// <summary>
        /// Picks the post-login root: MainNavigationPage on Android phones, MenuPage inside a
        /// navigation page on other phones, and TabletMainPage on tablets.
        /// </summary>
        public override void GotoMainPage()
        {
            // Drops every AuthenticationCompleted subscriber before the main page is shown.
            AuthenticationCompleted = null;
            try
            {
                Page mainPage;
                if (Device.Idiom == TargetIdiom.Phone)
                {
                    if (Device.RuntimePlatform == "Android")
                    {
                        mainPage = new MainNavigationPage();

                    }
                    else
                    {
                        mainPage = new MenuPage().WithinNavigationPage(true);
                    }
                }
                else
                {
                    mainPage = new NavigationPage(new TabletMainPage());
                }

                // With no page set yet, the new page simply becomes the root.
                if (MainPage == null)
                {
                    MainPage = mainPage;
                    return;
                }
                // A TabletMainPage that is about to be replaced unsubscribes its messages first.
                if (MainPage is NavigationPage nv)
                {
                    (nv.RootPage as TabletMainPage)?.UnsubscribeMessages();
                }
                // Android replaces the root page; other platforms push the main page modally over
                // the current one, which stays beneath it.
                if (Device.RuntimePlatform == "Android")
                {
                    MainPage = mainPage;
                }
                else
                {
                    MainPage.Navigation.PushModalAsync(mainPage);
                }
            }
            catch { }
        }

        /// <summary>
        /// Action-type notifications with text ask the user and navigate only on confirmation; with
        /// empty text they are dropped; any other type navigates immediately. Payload must be a
        /// Dictionary&lt;string, object&gt;, otherwise the cast throws InvalidCastException.
        /// </summary>
        void onNotificationReceived(NotificationPayload payload)
        {
            if (payload.NotificationInteractionType == NotificationInteractionType.Action)
            {
                if (string.IsNullOrEmpty(payload.Message))
                {
                    return;
                }
                UserDialogs.Instance.Confirm(new ConfirmConfig
                {
                    Message = payload.Message,
                    OkText = SmartManager.Properties.Resources.Show,
                    CancelText = SmartManager.Properties.Resources.Cancel,
                    OnAction = (confirmed) =>
                    {
                        if(confirmed)
                        {
                            navigateToDocument((Dictionary<string, object>)payload.Payload);
                        }
                    }
                });
                return;
            }
            navigateToDocument((Dictionary<string, object>)payload.Payload);
        }

        /// <summary>
        /// Navigation is left to PushNotificationReceived subscribers; with none attached, nothing
        /// happens.
        /// </summary>
        void navigateToDocument(Dictionary<string, object> additional)
        {
            PushNotificationReceived?.Invoke(this, new PushNotificationEventArgs(additional));
        }

        private void setGlobalResources()
        {
            Resources = new ResourceDictionary();

            var theme = Helpers.Settings.ITObject.IT_Enterprise;

           // Arguments follow the parameter order of setColors. iOS gets a different main colour
           // and a transparent badge background, and the switch colour is null, so no SwitchColor
           // key is added.
           setColors(Device.RuntimePlatform == "iOS" ? "#0D85FE" : "#234A8D", "#6D8AB9", "#405267", "#6D8AB9", "#007AFF", "#DFE2E8", "#1EAA33", "#B8D4BB",  null, "#E7F3FF", "#CFE3F6", Color.Black.GetHexString(), Color.Gray.GetHexString(), "#91c04f", Device.RuntimePlatform == "iOS" ? Color.Transparent.GetHexString() : "#234A8D");
        }

        /// <summary>
        /// Each key is added once to the fresh dictionary; ResourceDictionary.Add throws on a
        /// duplicate key, so a second call on the same Resources would fail.
        /// </summary>
        void setColors(string mainColorHex, string titleColorHex, string textColorHex, string subtextColorHex, string linkColorHex, string menuBackgroundColorHex, string badgeSelectedColorHex, string badgeUnselectedColorHex, string switchColorHex, string commentInColorHex, string commentOutColorHex, string coExecutorColorHex, string observerColorHex, string demoBackgrounHex, string badgeBackground)
        {
            Resources.Add("MainColor", Color.FromHex(mainColorHex));
            Resources.Add("TitleColor", Color.FromHex(titleColorHex));
            Resources.Add("TextColor", Color.FromHex(textColorHex));
            Resources.Add("SubtextColor", Color.FromHex(subtextColorHex));
            Resources.Add("LinkColor", Color.FromHex(linkColorHex));
            Resources.Add("MenuBackgroundColor", Color.FromHex(menuBackgroundColorHex));
            Resources.Add("BadgeSelectedColor", Color.FromHex(badgeSelectedColorHex));
            Resources.Add("BadgeUnselectedColor", Color.FromHex(badgeUnselectedColorHex));
            // Only a non-empty value adds SwitchColor, so this key can be missing from Resources.
            if(!string.IsNullOrEmpty(switchColorHex))
                Resources.Add("SwitchColor", Color.FromHex(switchColorHex));
            Resources.Add("CommentInColor", Color.FromHex(commentInColorHex));
            Resources.Add("CommentOutColor", Color.FromHex(commentOutColorHex));
            Resources.Add("CoExecutorColor", Color.FromHex(coExecutorColorHex));
            Resources.Add("ObserverColor", Color.FromHex(observerColorHex));
            Resources.Add("BackgroundDemo", Color.FromHex(demoBackgrounHex));
            Resources.Add("BadgeBackground", Color.FromHex(badgeBackground));
        }

        /// <summary>
        /// Opens a SignalR connection for this AppId. Any exception from creating the service,
        /// subscribing or connecting is caught here and leaves the app without live notifications.
        /// </summary>
        async void initializeSignalR()
        {
            try
            {
                SignalServices services = SignalServices.CreateServiceForApp(Current.AppId);
                services.OnMessageReceived += (o, message) =>
                {
                    // Parsed in two passes: first the outer envelope, then its Payload dictionary
                    // is serialised again and read as a NotificationPayload, with
                    // JsonDateTimeConverter applied in each pass.
                    IncomingPushNotificationEventArgs eventArgs =
                        JsonConvert.DeserializeObject<IncomingPushNotificationEventArgs>(message.Message,
                            new JsonDateTimeConverter());
                    string payloadJson = JsonConvert.SerializeObject((Dictionary<string, object>)eventArgs.Payload,
                        new JsonDateTimeConverter());
                    NotificationPayload payload =
                        JsonConvert.DeserializeObject<NotificationPayload>(payloadJson, new JsonDateTimeConverter());
                    // Every SignalR message is marked Action and carries the envelope's text, so
                    // on the onNotificationReceived path it prompts before navigating whenever
                    // that text is non-empty.
                    payload.NotificationInteractionType = NotificationInteractionType.Action;
                    payload.Message = eventArgs.Message;
                    // The handler can run off the UI thread; dispatching to the main thread lets
                    // the dialogs and page changes that follow run on the UI thread.
                    Device.BeginInvokeOnMainThread(() => { Current.OnIncomingPayload(payload); });
                };
                await services.Connect();
            }
            catch {

            }
        }
    }
}
