/*
 * The page lets the user pick a print type and a printer address and, on Android, find a Bluetooth
 * printer. The type button opens an auto-complete page built from the view model's type
 * dictionary. Picking an entry updates the button text, the address placeholder and the Bluetooth
 * toolbar item, then passes the type key and the typed address to SelectNewPrintType. Finishing
 * the address entry also calls SelectNewPrintType, with the saved type. The Bluetooth toolbar item
 * is added only when preferences are set manually and the type is "BT". Clicking it looks up and
 * connects the device cached in _activeDevice.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Common.CoreStandard.Tools;
using Common.CoreStandard.ViewModel;
using Common.ZplPrinting;
using Common.ZplPrinting.Helpers;
using Plugin.Bluetooth.Abstractions;
using Wms.ViewModel;
using WmsStandard.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Settings = Common.ZplPrinting.Helpers.Settings;

namespace WmsStandard.View.SettingsPages
{
    public partial class PrintSettingsPage : PrintSettingsPageXaml
    {
        /// <summary>
        /// Starts as the stored active Bluetooth device and is reused by getBluetoothDevice, so a
        /// new lookup only runs while this is null.
        /// </summary>
        private IBluetoothDevice _activeDevice = Common.ZplPrinting.Helpers.Settings.ActiveBlueToothDevice;

        public PrintSettingsPage()
        {
            InitializeComponent();

            var printType = Helpers.Settings.PrintType;
            PrintTypeButton.Text = ViewModel.PrintTypesDictionary[printType];
            setAddressPlaceHolder(printType);

            var printAddress = WmsStandard.Helpers.Settings.PrintAddress;
            // When the stored address matches this value per CompareEx, the entry stays empty and
            // the placeholder shows instead.
            if (!printAddress.CompareEx("BT:00:00:00:00:00"))
                PrintAddress.Text = printAddress;

            // Completed fires when editing ends; the saved type is passed again because only the
            // address changed.
            PrintAddress.Completed += (sender, args) =>
            {
                var address = PrintAddress.Text;
                ViewModel.SelectNewPrintType(Helpers.Settings.PrintType, address);
            };

            if (ViewModel.SetPreferencesManually && printType.CompareEx("BT"))
                createBluetoothButton();

            // On each switch change the toolbar item is re-added only if manual preferences and
            // the "BT" type both hold; leaving manual mode removes it.
            PrintSwitch.StateChanged += (sender, args) =>
            {
                if (ViewModel.SetPreferencesManually)
                {
                    if (ViewModel.SetPreferencesManually && Helpers.Settings.PrintType.CompareEx("BT"))
                        createBluetoothButton();
                }
                else
                    deleteBluetoothButton();
            };
        }

        private void PrintTypeButton_Clicked(object sender, EventArgs e)
        {
            using (new Refreshing(ViewModel))
            {
                // Each dictionary entry becomes a row whose AssignedValue is the whole
                // KeyValuePair, so AfterTapped gets both the key and the display text.
                var newAutoCompletePageParams = ViewModel.PrintTypesDictionary.Select(printType => new NewAutoCompletePageParams
                    {
                        Description = printType.Value,
                        AssignedValue = printType
                    })
                    .ToList();

                Navigation.SmartPush(new NewAutoCompletePage(new NewAutoCompleteViewModel
                {
                    AutoCompleteValue = new ObservableCollectionFast<NewAutoCompletePageParams>(newAutoCompletePageParams),
                    PageTitle = WmsStandard.Resources.WmsResources.PrintType,
                    IsScanCode = false,
                    AfterTapped = printType =>
                    {
                        // Values of any other type are ignored, and the callback returns null in
                        // every case.
                        if (printType is KeyValuePair<string,string>)
                        {
                            var kvp = (KeyValuePair<string, string>)printType;
                            var printtypekey = kvp.Key;
                            PrintTypeButton.Text = kvp.Value;
                            // The placeholder only shows a sample; SelectNewPrintType saves the
                            // address the user entered.
                            setAddressPlaceHolder(printtypekey);

                            if (ViewModel.SetPreferencesManually && printtypekey.CompareEx("BT"))
                                createBluetoothButton();
                            else
                                deleteBluetoothButton();

                            // The type is saved last, after the button, placeholder and toolbar
                            // already reflect it.
                            ViewModel.SelectNewPrintType(printtypekey, PrintAddress.Text);
                        }
                        return null;
                    }
                }));
            }
        }

        /// <summary>
        /// This sets the entry placeholder to a sample address for the type; unknown types leave
        /// the placeholder as it is.
        /// </summary>
        private void setAddressPlaceHolder(string printType)
        {
            if (printType == "BT")
                PrintAddress.Placeholder = "BT:01:23:45:67:89";
            else if (printType == "SR")
                PrintAddress.Placeholder = "192.168.0.1:0123";
            else if (printType == "WF")
                PrintAddress.Placeholder = "192.168.0.1";
            else if (printType == "LP")
                PrintAddress.Placeholder = WmsStandard.Resources.WmsResources.LocalPrinter;
        }

        private void deleteBluetoothButton()
        {
            // Both toolbar helpers return at once outside Android, so the Bluetooth item can only
            // exist there.
            if (Device.RuntimePlatform != "Android")
                return;
            var any = ToolbarItems.Any(toolbarItem => toolbarItem.Text.CompareEx(WmsStandard.Resources.WmsResources.Bluetooth));
            if (any)
            {
                var enumerable = ToolbarItems.Where(toolbarItem => toolbarItem.Text.CompareEx(WmsStandard.Resources.WmsResources.Bluetooth));
                var first = enumerable.FirstOrDefault();
                // Only the first matching item is removed; createBluetoothButton never adds
                // a second one.
                ToolbarItems.Remove(first);
            }
        }

        private void createBluetoothButton()
        {
            if (Device.RuntimePlatform != "Android")
                return;
            // This check keeps the item unique, so repeated calls from the constructor, switch and
            // picker add no duplicate.
            if (ToolbarItems.Any(toolbarItem => toolbarItem.Text.CompareEx(WmsStandard.Resources.WmsResources.Bluetooth)))
                return;

            var bluetoothButton = new ToolbarItem
            {
                Text = WmsStandard.Resources.WmsResources.Bluetooth,
                IconImageSource = "bluetooth.png"
            };

            bluetoothButton.Clicked += async (sender, args) =>
            {
                // The toast is posted to the main thread, and a 200 ms pause follows before the
                // device lookup begins.
                Device.BeginInvokeOnMainThread(() => { UserDialogs.Instance.Toast(WmsStandard.Resources.WmsResources.FindBluetoothDevice); });
                await Task.Delay(200);
                await getBluetoothDevice();
                // A found device is connected only when it is not already connected; a null result
                // leaves nothing to connect.
                if (_activeDevice != null && !_activeDevice.IsConnected)
                    await _activeDevice.Connect();
            };

            ToolbarItems.Add(bluetoothButton);
        }
        
        async Task getBluetoothDevice()
        {
            var zplPrint = new ZplPrint();
            // The ZplPrint lookup runs only when no device is cached, and its result is kept for
            // later clicks; on null a CheckBluetooth toast appears and the next click tries again.
            _activeDevice = _activeDevice ?? await zplPrint.GetActiveBlueToothDevice(true);
            if (_activeDevice == null)
                Device.BeginInvokeOnMainThread(() => { UserDialogs.Instance.Toast(WmsStandard.Resources.WmsResources.CheckBluetooth); });
        }
    }
}
