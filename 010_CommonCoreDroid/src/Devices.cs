using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Common.CoreDroid;
using Common.CoreStandard;
using Common.CoreStandard.Helpers;
using Common.CoreStandard.Interfaces;
using Common.CoreStandard.View;
using Plugin.Bluetooth;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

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
    /// Stands in for the phone's scanners: the camera answers the app's "ScanBarcode" request with the code its scanner page reads, and the
    /// built-in scanner, while it is on in the settings, sends each code it reads as "BarcodeScanedOnPage" (as its intent receiver would).
    /// </summary>
    public static class Scanners
    {
        public static void Start(object activity)
        {
            MessagingCenter.Subscribe<ApplicationBase, Action<string>>(activity, "ScanBarcode", async (app, done) => done(await QrScanPage.Scan()));
            if (ConsoleScreen.Current != null)
                ConsoleScreen.Current.Scanner = code =>
                {
                    if (Settings.ScannerInDevice)
                        MessagingCenter.Send(code, "BarcodeScanedOnPage");
                    return Settings.ScannerInDevice;
                };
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
    /// Stands in for Android's print service: the print job is a line on the screen.
    /// </summary>
    public class WebViewPrintService : IWebViewPrintService
    {
        public void Print(WebView view, string filePath)
        {
            ConsoleScreen.Current?.Print("[print] " + filePath);
        }
    }
}
