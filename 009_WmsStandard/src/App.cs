/*
 * Sets up the WMS application: fixed app identity, colour and feature flags, shared settings, a
 * WelcomeViewModel registration, the static process-type and memorized-field stores, and one
 * culture for every resource set. Each "AuthenticationComplete" message loads process types, from
 * the server when reachable (also caching them) or from the cached copy when offline. The same
 * handler applies returned Belralio properties and barcode prefixes, starts the SignalR listener,
 * and on Android with relocation enabled fetches and broadcasts location tracking parameters.
 * Connectivity changes show a status toast and post local-db and sync messages, and GotoMainPage
 * and StartRegistrationFlow swap MainPage after unsubscribing the old page.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Acr.UserDialogs;
using Common.CoreStandard;
using Common.CoreStandard.Converters;
using Common.CoreStandard.Helpers;
using Common.CoreStandard.Interfaces;
using Common.CoreStandard.Model;
using Common.CoreStandard.Repository;
using Common.CoreStandard.View;
using Common.CoreStandard.ViewModel;
using Belralio;
using Belralio.Model;
using Newtonsoft.Json;
using SignalR.Core.Model;
using SignalR.Core.Services;
using Wms.ViewModel;
using WmsStandard.Helpers;
using WmsStandard.Model;
using WmsStandard.Repository;
using WmsStandard.Resources;
using WmsStandard.Tools;
using WmsStandard.View;
using WmsStandard.ViewModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Settings = WmsStandard.Helpers.Settings;

namespace WmsStandard
{
    public class App : ApplicationBase
    {
        /// <summary>
        /// Set by OnStart so that the first connectivity change afterwards skips the toast; that
        /// event clears it again.
        /// </summary>
        private bool _isStart;
        /// <summary>
        /// These static stores are reset in Initialize; AvailableTypes is replaced again after each
        /// authentication.
        /// </summary>
        public static Dictionary<string, object> MemorizedItemFields { get; set; }
        public static Dictionary<string, object> MemorizedProcessFields { get; set; }
        public static List<Model.ProcessType> AvailableTypes { get; set; }

        public override string AppId => "WMS";
        public override string NotificationReceiverAppId => "BELRALIO";
        public override string MainAppColorHex => "#4A0072";
        public override string ConfirmHexColorHex => MainAppColorHex;
        public override Color MainAppColor => Color.FromHex(MainAppColorHex);
        public override bool AllowQrAuth => true;
        public override bool AllowQrAuthWithScanner => true;
        /// <summary>
        /// Push notifications are off only on UWP.
        /// </summary>
        public override bool PushNotificationsEnabled => Device.RuntimePlatform != "UWP";
        public override bool IgnoreGlobalVersionCheck => true;
        public override bool ShowAddSecureConnection => false;
        public override bool ShowUrlTransferButton => true;
        /// <summary>
        /// True only on Android tablets whose main display is narrower than 1280, e.g. a width of
        /// 1200 gives true and 1920 gives false.
        /// </summary>
        public override bool IsTablet => Device.RuntimePlatform == "Android" && Device.Idiom == TargetIdiom.Tablet && (DeviceDisplay.MainDisplayInfo.Width < 1280);
        public override bool ShowInsecureSSLHanderCheckBox => true;

        protected override void Initialize()
        {
            base.Initialize();
            Common.CoreStandard.Helpers.Settings.CheckNetworkStatus = true;
            Common.CoreStandard.Helpers.Settings.SaveLocalOfflineUserCredentials = true;
            // DependencyService now resolves requests for the common WelcomeViewModel to the WMS
            // subclass.
            DependencyService.Register<Common.CoreStandard.ViewModel.WelcomeViewModel, WmsStandard.ViewModel.WelcomeViewModel>();
            Belralio.App.RegisterFactories();
            AvailableTypes = new List<WmsStandard.Model.ProcessType>();
            MemorizedItemFields = new Dictionary<string, object>();
            MemorizedProcessFields = new Dictionary<string, object>();
            // The saved culture name is applied to the WMS, Formio, common and Belralio resource
            // sets, so all of them localize alike.
            var ci = new CultureInfo(Common.CoreStandard.Helpers.Settings.Culture);
            WmsResources.Culture = ci;
            FormioEngineStandard.Properties.Resources.Culture = ci;
            Common.CoreStandard.Properties.Resources.Culture = ci;
            Belralio.Resources.BelralioResources.Culture = ci;

            // A null source means the message is handled from any sender, and it runs again on
            // every completed authentication.
            MessagingCenter.Subscribe(this, "AuthenticationComplete",
            (ApplicationBase s) =>
            {
                var processTypesRequestResult = new ProcessTypesRequestResult();
                var documentRealmRepository = new DocumentRealmRepository();

                if (IsNetworkReachable)
                {
                    // Runs synchronously inside the message handler, so the rest of the handler
                    // sees the fetched types before saving and before reading belralio properties or
                    // barcode prefixes.
                    processTypesRequestResult = AsyncHelpers.RunSync(WebRequestsService.GetProcessTypes);
                    // The quota is set from the freshly fetched types before they are stored or
                    // cached.
                    WebRequestsService.SetProcessesQuota(processTypesRequestResult.Types);

                    AvailableTypes = processTypesRequestResult.Types;
                    // The cache is keyed by server URL and app id, the same pair the offline
                    // branch reads back.
                    documentRealmRepository.SaveProcessTypes(AvailableTypes, Common.CoreStandard.Helpers.Settings.Url, Current.AppId);
                }
                else
                {
                    // Offline, the request result stays empty, so belralio properties and barcode
                    // prefixes are left unchanged below.
                    AvailableTypes = documentRealmRepository.RetrieveProcessTypes(Current.AppId, Common.CoreStandard.Helpers.Settings.Url);
                }

                var belralioProperties = processTypesRequestResult.BelralioProperties;
                if (belralioProperties != null)
                {
                    Belralio.Settings.Properties = belralioProperties;
                    // Takes the first channel, or null when the list is empty or missing.
                    Belralio.Settings.CurrentChannel = belralioProperties.AvailableChannels?.FirstOrDefault();
                }

                var barcodePrefixes = processTypesRequestResult.BarcodePrefixes;
                if (barcodePrefixes != null)
                {
                    Settings.BarcodePrefixes = barcodePrefixes;
                }

                // Runs online and offline alike; being async void, it is not awaited, so the
                // handler goes on while the connection opens.
                initializeSignalR();

                // Without Belralio properties, as offline, relocation counts as disabled and
                // tracking is skipped.
                var isRelocationEnabled = belralioProperties?.IsRelocationEnabled ?? false;

                if (Device.RuntimePlatform != "Android" || !isRelocationEnabled)
                {
                    return;
                }

                // Blocks the handler behind a loading indicator until tracking parameters for this
                // device's MAC address arrive.
                var trackingParameters = AsyncHelpers.RunSync(async () => await Common.CoreStandard.Repository.LocationRepository.GetTrackingParameters(DependencyService.Get<IMacAddressProvider>().MacAddress)
                        .ExecuteWithLoading(WmsResources.Loading));

                MessagingCenter.Send(ApplicationBase.Current, "LocationTrackingParametersReceived", trackingParameters);
            }, null);
        }

        protected override void OnStart()
        {
            _isStart = true;
            // Only after OnStart does the app react to connectivity changes.
            Connectivity.ConnectivityChanged += currentOnConnectivityTypeChanged;
            base.OnStart();
        }

        private void currentOnConnectivityTypeChanged(object sender, ConnectivityChangedEventArgs connectivityTypeChangedEventArgs)
        {
            if(!_isStart)
            {
                // UWP uses the base reachability check, Android needs internet access, and any
                // other platform always shows Off.
                var status = Device.RuntimePlatform == "UWP" && ApplicationBase.IsNetworkReachable
                             || Device.RuntimePlatform == "Android" && Connectivity.NetworkAccess == NetworkAccess.Internet
                    ? WmsResources.On
                    : WmsResources.Off;

                UserDialogs.Instance.Toast(string.Format(WmsResources.ConnectionStatus, status));
            }
            else
            {
                _isStart = false;
            }

            try
            {
                // Both messages go out on every change, including the first one after start.
                MessagingCenter.Send(Current, Tools.Messages.OperationsInLocalDb);
                MessagingCenter.Send(Current, Tools.Messages.NeedSync);
            }
            catch(Exception e)
            {
                // Only the inner exception's stack trace is logged, which is null when there is no
                // inner exception.
                LogHelper.WriteToLog("Error CurrentOnConnectivityTypeChanged : ", e.InnerException?.StackTrace, "");
            }
        }

        public override void StartRegistrationFlow()
        {
            (MainPage as ISubscriber)?.UnsubscribeFromMessages();
            MainPage = new AuthenticationPage().WithinNavigationPage(true);
        }

        public override void GotoMainPage()
        {
            // Clearing this flag lets processes be opened again from the main page.
            Settings.IsDisableOpenProcess = false;

            if (!IsActive)
            {
                // While the app is inactive the request is only recorded and MainPage stays as it
                // is.
                PendingToOpenMainPage = true;
                return;
            }

            // The page swap is marshalled to the UI thread because this can be called from
            // background code.
            Device.BeginInvokeOnMainThread(() =>
            {
                (MainPage as ISubscriber)?.UnsubscribeFromMessages();
                MainPage = new WmsNavigationPage();
            });
        }

        private async void initializeSignalR()
        {
            try
            {
                var service = SignalServices.CreateServiceForApp(NotificationReceiverAppId);
                service.OnMessageReceived += (o, message) =>
                {
                    // Parse message
                    var incomingPushNotificationEventArgs =
                        JsonConvert.DeserializeObject<IncomingPushNotificationEventArgs>(message.Message,
                            new JsonDateTimeConverter());

                    // Round-tripping through JSON turns the loosely typed payload into a
                    // NotificationPayload, with the same date converter used both ways.
                    var payloadString = JsonConvert.SerializeObject(incomingPushNotificationEventArgs.Payload,
                        new JsonDateTimeConverter());
                    var payload = JsonConvert.DeserializeObject<NotificationPayload>(payloadString,
                        new JsonDateTimeConverter());

                    // Received payloads are marked as OnReceive and carry the outer notification
                    // text.
                    payload.NotificationInteractionType = NotificationInteractionType.OnReceive;
                    payload.Message = incomingPushNotificationEventArgs.Message;

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Current.OnIncomingPayload(payload);
                    });
                };

                // Exceptions from creating or connecting the service end in the empty catch below.
                await service.Connect();
            }
            catch
            {
                // ignored
            }
        }
    }
}
