/*
 * Keeps one SignalR hub connection per app id and raises an event for each message the hub pushes.
 * The connection is retried when it closes, when the network returns and after sign-in.
 * CreateServiceForApp is the entry point. Connect starts the connection, then registers the app id
 * and current ticket with the hub's Subscribe method, using one of three attempts on each call.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNet.SignalR.Client;
using Common.CoreStandard.Helpers;
using Xamarin.Forms;
using Common.CoreStandard;
using System.Collections.Generic;
using SignalR.Core.Model;

namespace SignalR.Core.Services
{
    public class SignalServices : IChatServices
    {
        private static readonly Dictionary<string, SignalServices> ServicesCache = new Dictionary<string, SignalServices>();
        private readonly HubConnection _connection;
        private readonly IHubProxy _proxy;
        private readonly string _appId;
        public event EventHandler<ChatMessage> OnMessageReceived;

        public static SignalServices CreateServiceForApp(string appId)
        {
            // One instance per app id, so each app keeps a single connection. An instance made
            // for an earlier sign-in is retired, so only the current ticket keeps a connection.
            if (ServicesCache.TryGetValue(appId, out var resultingService) && resultingService._ticket != Settings.Ticket)
            {
                resultingService.retire();
                resultingService = null;
            }
            if (resultingService == null)
                resultingService = ServicesCache[appId] = new SignalServices(appId);
            return resultingService;
        }

        public bool IsConnected => _connection.State == ConnectionState.Connected;

        /// <summary>
        /// Attempts left before Connect stops trying. Three failed starts in a row bring it to
        /// zero, and later calls return at once until sign-in or a success restores three.
        /// </summary>
        private int _triesLeft = 3;

        /// <summary>
        /// Captured at construction, so CreateServiceForApp can tell whether the sign-in has
        /// changed since then.
        /// </summary>
        private readonly string _ticket = Settings.Ticket;

        private SignalServices(string appId)
        {
            _connection = new HubConnection(WebServiceHelper.GetSignalRUrl(), false);
            _proxy = _connection.CreateHubProxy("MessageHub");
            _appId = appId;
            // Each pushed string is wrapped in a new ChatMessage; with no subscribers it is
            // dropped.
            _proxy.On<string>("ReceiveMessage", (message) => { 
                OnMessageReceived?.Invoke(this, new ChatMessage{ Message = message});
            });

            // Every close, including one caused by retire, leads back into Connect, whose guard
            // decides whether to reopen.
            _connection.Closed += async () => await Connect();

            MessagingCenter.Subscribe<ApplicationBase, bool>(this, "NetworkReachableChanged", async (sender, isConnected) =>
            {
                if (isConnected)
                    await Connect();
            });

            MessagingCenter.Subscribe<ApplicationBase>(this, "AuthenticationComplete", sender =>
            {
                // Sign-in restores the attempts; the next lookup retires this instance if the
                // ticket has changed.
                _triesLeft = 3;
            });
        }

        private void retire()
        {
            // Set before Stop, so the Closed handler's Connect call returns at once instead of
            // reopening the retired connection.
            _triesLeft = 0;
            MessagingCenter.Unsubscribe<ApplicationBase, bool>(this, "NetworkReachableChanged");
            MessagingCenter.Unsubscribe<ApplicationBase>(this, "AuthenticationComplete");
            _connection.Stop();
        }

        public async Task Connect()
        {
            if (IsConnected || _triesLeft == 0)
                return;
            try
            {
                // The decrement comes before Start, so a failure still uses up the attempt.
                _triesLeft--;
                await _connection.Start();
                await _proxy.Invoke("Subscribe", _appId, Settings.Ticket);
            }
            catch
            {
                // Failures are swallowed: the counter stays lowered and the caller sees a
                // completed task.
                return;
            }
            _triesLeft = 3;
        }
    }
}
