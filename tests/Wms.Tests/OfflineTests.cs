/*
 * Checks the warehouse app's offline work and related features. Documents and positions scanned
 * without a network are kept locally and sent on Sync data. A document another user saves is
 * pushed to the list, and the settings keep their choices. Phone resets the local repositories,
 * the connectivity handlers and the push service cache by reflection, so no state from an earlier
 * app carries over. Network switches connectivity on the screen and waits until nothing is
 * loading. Scan types a code into the entry and finishes it. Scanned joins the codes sent with a
 * given method.
 */
using System;
using System.Collections;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Reflection;
using System.Text.Json.Nodes;
using WmsStandard.Repository;
using Xamarin.Essentials;
using Xunit;
using Settings = WmsStandard.Helpers.Settings;

namespace Wms.Tests
{
    /// <summary>Offline work and sync, pushes and settings of the warehouse app, typed on the console screen against the in-process server.</summary>
    public class OfflineTests
    {
        /// <summary>A phone whose app starts as a new process would: without the last app's local stores, connectivity handlers and push connection.</summary>
        static WmsPhone Phone()
        {
            const BindingFlags statics = BindingFlags.Static | BindingFlags.NonPublic;
            foreach (var type in new[] { typeof(DocumentRealmRepository), typeof(ItemRealmRepository) })
                type.GetField("_instance", statics).SetValue(null, null);
            // Setting the event's backing field to null drops handlers added by earlier apps.
            // Otherwise those handlers would still run when connectivity changes here.
            typeof(Connectivity).GetField(nameof(Connectivity.ConnectivityChanged), statics).SetValue(null, null);
            ((IDictionary)typeof(SignalR.Core.Services.SignalServices).GetField("ServicesCache", statics).GetValue(null)).Clear();
            return new WmsPhone();
        }

        static void Network(WmsPhone wms, NetworkAccess access)
        {
            wms.Screen.Invoke(() => Connectivity.NetworkAccess = access);
            // Waiting for Loading to disappear keeps the next step from acting while the app is
            // still reacting to the change.
            wms.Until(t => !t.Contains("Loading"));
        }

        static string Scan(WmsPhone wms, string code)
        {
            wms.Send($"type {wms.N("entry:")} {code}");
            return wms.Send($"done {wms.N("entry:")}");
        }

        /// <summary>
        /// The codes are joined with spaces, so a single matching request yields just its code.
        /// </summary>
        static string Scanned(WmsPhone wms, string method) =>
            string.Join(" ", wms.Phone.Requests().Where(r => r.Method == method).Select(r => JsonNode.Parse(r.Params)["ScannedQrCode"]));

        [Fact]
        public void J23_DocumentsScannedOfflineReachTheServerOnSync()
        {
            using var wms = Phone();
            try
            {
                Network(wms, NetworkAccess.None);
                // Offline, the scanned document appears in the list, but no scan request reaches
                // the server.
                Assert.Contains(". R-0005\n", Scan(wms, "R-0005"));
                Assert.Equal(0, wms.Calls("WMS.DOCUMENTSCANQR"));

                Network(wms, NetworkAccess.Internet);
                // Sync data appears in the toolbar only once the connection is back.
                Assert.Contains("toolbar: Add document | Multiple choice | Filter | Sync data", wms.Until(t => t.Contains("Sync data")));
                Assert.Contains("Data synchronized", wms.Send("tool Sync data"));
                Assert.Equal("R-0005", Scanned(wms, "WMS.DOCUMENTSCANQR"));
                // After the sync, no receipt is left waiting in the local store.
                Assert.Empty(DocumentRealmRepository.Instance.RetrieveDocumentsForSync("RECEIPT"));
            }
            finally
            {
                Connectivity.NetworkAccess = NetworkAccess.Internet;
            }
        }

        [Fact]
        public void J24_ADocumentAnotherUserAddsIsPushedAndTheMenuOpensBelralio()
        {
            using var wms = Phone();
            using var http = new HttpClient();
            // The push can only reach the app once it has subscribed under OLENA's user id.
            wms.Until(_ => wms.Phone.Server.Hub.Subscribers(wms.Phone.Server.Store.UserByLogin("OLENA").Id).Any());
            // Call posts a JSON method call straight to the server, as another user's app would,
            // and parses the reply.
            JsonNode Call(string method, object args, string ticket = null) => JsonNode.Parse(http.PostAsJsonAsync(wms.Phone.Server.BaseUrl,
                new { method, @params = args, ticket }).Result.Content.ReadAsStringAsync().Result);
            var ticket = (string)Call("AUTH.LOGIN", new { LOGIN = "TARAS", PASSWORD = "taras1", APPID = "WMS" })["TICKET"];
            // Saving a receipt under the second user's ticket makes the server push it. The app
            // then shows a button that opens the new processes.
            Call("WMS.SAVEDOCUMENT", new { Process = new { ID = "0", TYPE = "RECEIPT", CONTENT = new { NUMBER = "R-0013", DATE = DateTime.Today, SUPPLIER = "S02", STATUS = "NEW" } } }, ticket);

            wms.Until(t => t.Contains("[Посмотреть новые процессы]"));
            Assert.Contains("Number R-0013", wms.Tap("[Посмотреть новые процессы]"));

            wms.Send("menu");
            // The feed page loads its items after it opens, so the test waits for them.
            Assert.Contains("(HubFeedPage)", wms.Tap("[feed_menu.png]"));
            Assert.Contains("City news", wms.Until(t => t.Contains("City news")));
        }

        [Fact]
        public void J25_SettingsKeepTheOfflineModePrintAndScannerChoices()
        {
            using var wms = Phone();
            wms.Menu("Settings");
            // Each toggle writes to Settings at once, which the assertion right after checks.
            wms.Send($"toggle {wms.N("[ ] Offline mode")}");
            Assert.True(Settings.AutomaticallyOfflineMode);
            wms.Send("tap 2");
            Assert.Contains("[By printer name]", wms.Send($"toggle {wms.N("[ ] Set")}"));
            Assert.True(Settings.CustomPrintType);
            // Picking a print type keeps the typed address; its sample is only the placeholder.
            wms.Send($"type {wms.N("entry")} 10.0.0.7:9100");
            wms.Tap("[By printer name]");
            // Switching to Wi-Fi keeps the typed address in the entry and stores WF next to it.
            Assert.Contains("entry: \"10.0.0.7:9100\"\n", wms.Tap("Wi-Fi"));
            Assert.Equal(("WF", "10.0.0.7:9100"), (Settings.PrintType, Settings.PrintAddress));
            wms.Send("tap 3");
            wms.Send($"toggle {wms.N("integrated")}");
            wms.Tap("[Intent action]");
            Assert.Contains("[com.scanner.ACTION_DECODE]", wms.Tap("com.scanner.ACTION_DECODE"));
            Assert.Matches(@"\. barcode_string\n.*\n.*\. decode_data\n", wms.Tap("Intent string extra", 1));
            Assert.Contains("[decode_data]", wms.Tap("decode_data"));
            Assert.Equal(("com.scanner.ACTION_DECODE", "decode_data"), (Common.CoreStandard.Helpers.Settings.ScanIntentAction, Common.CoreStandard.Helpers.Settings.ScanIntentStringExtra));
            // Settings outlive the test, so offline mode is switched back off.
            Settings.AutomaticallyOfflineMode = false;
        }

        [Fact]
        public void OfflineQueue_PositionsWaitForOfflineModeAndLeaveTheQueueOnceSynced()
        {
            using var wms = Phone();
            wms.Tap("Number R-0012");
            try
            {
                Network(wms, NetworkAccess.None);
                Scan(wms, "SKU-1");
                // Without offline mode, a scan with no network is refused with a toast. Once the
                // setting is on, the same scan is kept locally.
                Assert.Contains("[toast] A connection is needed", wms.Phone.Output.ToString());
                Settings.AutomaticallyOfflineMode = true;
                Assert.Contains(". SKU-1\n", Scan(wms, "SKU-1"));

                Network(wms, NetworkAccess.Internet);
                wms.Until(t => t.Contains("Sync data"));
                wms.Send("tool Sync data");
                // The sync result comes as an alert, so the test waits for the alert.
                Assert.Contains("Data synchronized", wms.Until(t => t.Contains("alert")));
                Assert.Equal("SKU-1", Scanned(wms, "WMS.POSITIONSCANCODE"));
                // Once synced, nothing is left waiting for sync under these keys.
                Assert.Empty(ItemRealmRepository.Instance.RetrieveItemsForSync("1012", "LINE"));
            }
            finally
            {
                // Both values are static, so they are restored even if an assertion fails, to keep
                // later tests from starting offline.
                Connectivity.NetworkAccess = NetworkAccess.Internet;
                Settings.AutomaticallyOfflineMode = false;
            }
        }
    }
}
