/*
 * Configures the Belralio application on top of ApplicationBase: its identity flags, its
 * dependency registrations, and what happens after authentication and after a web-service URL
 * change. Initialize registers the Belralio welcome view model and the view model factories. It
 * subscribes to "AuthenticationComplete", which loads the user's properties into Settings, picks
 * the current channel and starts a SignalR connection; on Android with relocation enabled it also
 * publishes location-tracking parameters. A "UrlChanged" message resets the factories.
 * GotoMainPage uses the stored properties to choose between the main navigation page and an error
 * page, and it is deferred while the app is inactive.
 */
using System;
using System.Linq;
using Common.CoreStandard;
using Common.CoreStandard.Controls;
using Common.CoreStandard.View;
using Newtonsoft.Json;
using Xamarin.Forms;
using Common.CoreStandard.Helpers;
using Belralio.ViewModel;
using Belralio.Factory;
using Device = Xamarin.Forms.Device;
using Belralio.Resources;
using Belralio.Model;
using Belralio.Repository;
using Common.CoreStandard.Interfaces;
using Common.CoreStandard.ViewModel;
using Common.CoreStandard.Model;
using Common.CoreStandard.Tools;
using Common.CoreStandard.Repository;
using Common.CoreStandard.Converters;
using SignalR.Core.Services;
using SignalR.Core.Model;
using System.Globalization;

namespace Belralio
{
    public class App : ApplicationBase
    {
        public const string TrackingId = "UA-00000000-0";

        #region content implementation

        public override string AppId => "BELRALIO";

        public override string AppName => "Belralio";

        public override bool PushNotificationsEnabled => true;

        public override bool IgnoreGlobalVersionCheck => true;

        public override bool AllowQrAuth => true;

        #endregion

        /// <summary>
        /// Time of the last properties load in the AuthenticationComplete handler; it starts at
        /// DateTime.MinValue, so the first message is never throttled.
        /// </summary>
        DateTime _lastPropertiesLoad;

        /// <summary>The view model factories that Belralio's pages get from DependencyService, also where another app shows them.</summary>
        public static void RegisterFactories()
        {
            // Register<TInterface, TImpl> makes DependencyService.Get return one global instance
            // per interface by default, so the UrlChanged handler below resets the same factory
            // objects that pages use.
            DependencyService.Register<IHubViewModelFactory, HubViewModelFactory>();
            DependencyService.Register<IChannelViewModelFactory, ChannelViewModelFactory>();
            DependencyService.Register<IHubListViewModelFactory, HubListViewModelFactory>();
            DependencyService.Register<IProfileViewModelFactory, ProfileViewModelFactory>();
            DependencyService.Register<IUserChannelViewModelFactory, UserChannelViewModelFactory>();
            DependencyService.Register<IMessageViewModelFactory, MessageViewModelFactory>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            // Swaps the common WelcomeViewModel for the Belralio subclass, so code asking
            // DependencyService for the base type gets Belralio's.
            DependencyService.Register<Common.CoreStandard.ViewModel.WelcomeViewModel, Belralio.ViewModel.WelcomeViewModel>();
            RegisterFactories();

            MessagingCenter.Subscribe<ApplicationBase>(this, "AuthenticationComplete", (obj) =>
            {
                // Repeated AuthenticationComplete messages within 2 seconds of the last load are
                // ignored; for example, a message 1.5 s after the previous load returns here.
                if ((DateTime.Now - _lastPropertiesLoad).TotalSeconds < 2)
                    return;

                // Blocks the handler until the properties arrive, because every later step reads
                // them synchronously.
                var properties = AsyncHelpers.RunSync(() => PropertiesRepository.LoadProperties());

                Settings.Properties = properties;
                // The setter above serializes the properties into Preferences, and this getter
                // deserializes them again; the current channel becomes the first available
                // channel, or null when the list is null or empty.
                Settings.CurrentChannel = Settings.Properties.AvailableChannels?.FirstOrDefault();

                // Recorded after the load finishes, so the 2-second window counts from the end of
                // the load.
                _lastPropertiesLoad = DateTime.Now;

                // initializeSignalR is async void and is not awaited, so the handler continues
                // while the connection is being made; each load outside the window creates another
                // connection.
                initializeSignalR();

                // Tracking parameters are requested only on Android, and only when the loaded
                // properties enable relocation.
                if (Device.RuntimePlatform != Device.Android || !properties.IsRelocationEnabled)
                    return;

                var parameters = AsyncHelpers.RunSync(async() =>
                {
                    // The MAC address from the platform's IMacAddressProvider is the argument to
                    // the tracking-parameters request.
                    return await LocationRepository.GetTrackingParameters(DependencyService.Get<IMacAddressProvider>().MacAddress);
                });

                // Broadcasts the parameters to whichever subscriber listens for
                // LocationTrackingParametersReceived.
                MessagingCenter.Send<ApplicationBase, LocationTrackingParameters>(ApplicationBase.Current, "LocationTrackingParametersReceived", parameters);
            });

            // Belralio strings and the shared Common strings both take the culture stored in the
            // common Settings, so both are localized alike.
            BelralioResources.Culture = new CultureInfo(Common.CoreStandard.Helpers.Settings.Culture);
            Common.CoreStandard.Properties.Resources.Culture = BelralioResources.Culture;

            MessagingCenter.Subscribe<ApplicationBase, UrlSettingsViewModel.WebServiceURLViewModel>(this, "UrlChanged", (sender, viewModel) =>
            {
                // On a URL change every registered factory except the message factory is reset.
                DependencyService.Get<IHubListViewModelFactory>().Reset();
                DependencyService.Get<IHubViewModelFactory>().Reset();
                DependencyService.Get<IChannelViewModelFactory>().Reset();
                DependencyService.Get<IProfileViewModelFactory>().Reset();
                DependencyService.Get<IUserChannelViewModelFactory>().Reset();
            });
        }

        public override void InitGoogleAnalytics()
        {
            base.InitGoogleAnalytics();
        }

        public override void StartRegistrationFlow()
        {
            base.StartRegistrationFlow();

            // On the very first launch the flag is only cleared and the page set by the base flow
            // stays; on later launches the authentication page is shown inside a navigation page.
            if (Settings.IsFirstLaunch)
            {
                Settings.IsFirstLaunch = false;
            }
            else
            {
                MainPage = new AuthenticationPage().WithinNavigationPage();
            }
                
        }

        public override void GotoMainPage()
        {
            // While the app is inactive the request is only recorded in PendingToOpenMainPage, and
            // no page is touched.
            if (!IsActive) {
                PendingToOpenMainPage = true;
                return;
            }

            var properties = Settings.Properties;
            var hasAccess = properties.HasAccess;
            // hasFeeds is false both for a null channel list and for an empty one.
            var hasFeeds = properties.AvailableChannels != null && properties.AvailableChannels.Any();

            if (hasAccess && hasFeeds)
            {
	            (MainPage as View.BelralioNavigationPage)?.UnsubscribeMessages();

	            // Without a main page, the new page becomes MainPage on the UI thread; otherwise
	            // it is pushed modally over the current page.
	            if (MainPage == null) {
		            Device.BeginInvokeOnMainThread(() => {
			            MainPage = new View.BelralioNavigationPage();
		            });
	            }
				else
					MainPage.Navigation.PushModalAsync(new View.BelralioNavigationPage());
			}
			else
			{
				// With channels but no access, the server's ErrorMessage is shown; with no
				// channels, the no-channels text is shown whatever the access flag says.
				var hasFeedsMessage = hasFeeds ? Settings.Properties.ErrorMessage : BelralioResources.NoChannelsForUser;

				var errorPage = new ErrorPage(hasFeedsMessage);

				errorPage.AddDoneButton(BelralioResources.Back, mainPage: null);

				if (MainPage == null) {
					Device.BeginInvokeOnMainThread(() => {
						MainPage = errorPage.WithinNavigationPage();
					});
				}
				else
					MainPage.Navigation.PushModalAsync(errorPage.WithinNavigationPage());
			}
		}

		async void initializeSignalR()
        {
            try
            {
                var connection = SignalServices.CreateServiceForApp(ApplicationBase.Current.AppId);

                connection.OnMessageReceived += (object o, ChatMessage message) =>
                {
                    // Each message body is JSON for IncomingPushNotificationEventArgs. Its Payload
                    // is serialized again and parsed as NotificationPayload, turning whatever
                    // object the first pass produced into the concrete payload type, with the same
                    // date converter on both passes.
                    var incomingPushNotification = JsonConvert.DeserializeObject<Common.CoreStandard.Interfaces.IncomingPushNotificationEventArgs>(message.Message, new JsonDateTimeConverter());

                    var payload = JsonConvert.DeserializeObject<Common.CoreStandard.Interfaces.NotificationPayload>(JsonConvert.SerializeObject(incomingPushNotification.Payload, new JsonDateTimeConverter()), new JsonDateTimeConverter());
                    // Marks the payload as received rather than opened and copies in the
                    // notification's text before the app handles it.
                    payload.NotificationInteractionType = Common.CoreStandard.Interfaces.NotificationInteractionType.OnReceived;
                    payload.Message = incomingPushNotification.Message;

                    // OnIncomingPayload is posted to the main thread rather than run on the thread
                    // that raised the event.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Common.CoreStandard.ApplicationBase.Current.OnIncomingPayload(payload);
                    });
                };

                // Exceptions from creating or connecting the service are caught and discarded
                // below; exceptions thrown inside the handler after Connect returns are outside
                // this try.
                await connection.Connect();
            }
            catch { }
        }
    }
}
