using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Print;
using Android.Webkit;
using Common.CoreDroid;
using Common.CoreStandard;
using Common.CoreStandard.Helpers;
using Common.CoreStandard.Interfaces;
using Common.CoreStandard.View;
using Plugin.Bluetooth;
using Xamarin.Essentials;
using Xamarin.Forms;
using WebView = Xamarin.Forms.WebView;

[assembly: Dependency(typeof(BluetoothProvider))]
[assembly: Dependency(typeof(BluetoothScannerProvider))]
[assembly: Dependency(typeof(WiredScannerProvider))]
[assembly: Dependency(typeof(WebViewPrintService))]
namespace Common.CoreDroid
{
    /// <summary>
    /// Stands in for the Bluetooth permission request: Bluetooth scanning needs the location permission.
    /// </summary>
    public class BluetoothProvider : IBluetoothProvider
    {
        public Task CheckPermissions()
        {
            return Permissions.RequestAsync<Permissions.LocationWhenInUse>();
        }
    }

    /// <summary>
    /// The phone's scanners: the camera answers the app's "ScanBarcode" request with the code its scanner page reads, and the integrated
    /// scanner's broadcasts (the intent action of the settings, as the activity starts) are received.
    /// </summary>
    public static class Scanners
    {
        public static void Start(Activity activity)
        {
            MessagingCenter.Subscribe<ApplicationBase, Action<string>>(activity, "ScanBarcode", async (app, done) => done(await QrScanPage.Scan()));
            if (!string.IsNullOrEmpty(Settings.ScanIntentAction))
                activity.RegisterReceiver(new IntegratedScannerReceiver(), new IntentFilter(Settings.ScanIntentAction));
        }
    }

    /// <summary>
    /// While the integrated scanner is on in the settings, the code in the string extra of the settings goes to the scanning page as "BarcodeScanedOnPage".
    /// </summary>
    public class IntegratedScannerReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            var code = intent.GetStringExtra(Settings.ScanIntentStringExtra);
            if (Settings.ScannerInDevice && code != null)
                MessagingCenter.Send(code, "BarcodeScanedOnPage");
        }
    }

    /// <summary>
    /// Stands in for a Bluetooth barcode scanner: the connected ones are the paired devices of Plugin.Bluetooth; none sends codes on this phone.
    /// </summary>
    public class BluetoothScannerProvider : IBluetoothScannerProvider
    {
        public void SetPageId(Guid pageId)
        {
        }

        public List<string> GetConnectedDevicesList()
        {
            return CrossBluetooth.PairedDevices.Where(d => d.IsConnected).Select(d => d.Address).ToList();
        }
    }

    /// <summary>
    /// Stands in for a wired (keyboard wedge) scanner: none is plugged into this phone, so no page gets codes.
    /// </summary>
    public class WiredScannerProvider : IWiredScannerProvider
    {
        public void SetPageId(Guid pageId)
        {
        }
    }

    /// <summary>
    /// Android's print service prints the file once a web view has loaded it.
    /// </summary>
    public class WebViewPrintService : WebViewClient, IWebViewPrintService
    {
        public void Print(WebView view, string filePath)
        {
            var webView = new Android.Webkit.WebView(Android.App.Application.Context);
            webView.SetWebViewClient(this);
            webView.LoadUrl(new Uri(filePath).AbsoluteUri);
        }

        public override void OnPageFinished(Android.Webkit.WebView view, string url)
        {
            var printManager = (PrintManager)view.Context.GetSystemService(Context.PrintService);
            printManager.Print(url, view.CreatePrintDocumentAdapter(url), null);
        }
    }
}
