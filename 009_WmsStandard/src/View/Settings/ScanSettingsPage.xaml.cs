using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Acr.UserDialogs;
using Common.CoreStandard.Helpers;
using Common.CoreStandard.Interfaces;
using Common.CoreStandard.Tools;
using Common.CoreStandard.ViewModel;
using Nito.AsyncEx;
using Wms.ViewModel;
using WmsStandard.Controls;
using WmsStandard.Model;
using WmsStandard.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WmsStandard.View.SettingsPages
{
    [DesignTimeVisible(false)]
    public partial class ScanSettingsPage : ScanSettingsPageXaml
    {
        private string _scanAction = string.Empty;
        private IntentActionSettings _settings;
        private readonly IBluetoothScannerProvider _bluetoothProvider;

        public ScanSettingsPage()
        {
            InitializeComponent();
            if (Device.RuntimePlatform == Device.Android)
            {
                _bluetoothProvider = DependencyService.Get<IBluetoothScannerProvider>();
                // The retries run back to back with no delay, so they only help if a repeated
                // lookup can succeed at once.
                if (_bluetoothProvider == null)
                //keep trying below steps bc on cold start first get returns null
                {
                    for (var i = 0; i < 3; i++)
                    {
                        _bluetoothProvider = DependencyService.Get<IBluetoothScannerProvider>();
                        if (_bluetoothProvider != null) break;
                    }
                }

                var scannerName = Settings.ScannerName;
                // Without a provider the saved scanner cannot be checked, so it is kept as it is.
                if (!string.IsNullOrEmpty(scannerName) && _bluetoothProvider != null)
                {
                    var list = _bluetoothProvider.GetConnectedDevicesList();
                    if (list != null && list.Contains(scannerName))
                    {
                        BluethoothScannerNameButton.Text = scannerName;
                    }
                    else
                    {
                        // A saved scanner that is no longer paired is cleared, so the button falls
                        // back to the generic label below.
                        Settings.ScannerName = string.Empty;
                    }
                }

                // Reached with an empty label when no scanner was saved or none could be checked,
                // and when the saved one was cleared above.
                if (string.IsNullOrEmpty(BluethoothScannerNameButton.Text))
                {
                    BluethoothScannerNameButton.Text = WmsResources.AvailableDevices;
                }

                loadIntentAction();

                var scanAction = Settings.ScanIntentAction;
                if (!string.IsNullOrEmpty(scanAction))
                {
                    ScanActionButton.Text = scanAction;
                    _scanAction = scanAction;
                }
                else
                {
                    ScanActionButton.Text = WmsResources.IntentAction;
                }

                var scanString = Settings.ScanIntentStringExtra;
                // The saved extra is shown only if the server list still pairs it with the saved
                // action; otherwise the placeholder label is shown and the stored value is left as
                // is.
                if (!string.IsNullOrEmpty(scanString) && !string.IsNullOrEmpty(scanAction))
                {
                    if (_settings.Settings?.Where(setting => setting.Action == scanAction
                        && setting.StringExtra == scanString).Any() == true)
                    {
                        ScanStringButton.Text = scanString;
                    }
                    else
                    {
                        ScanStringButton.Text = WmsResources.IntentStringExtra;
                    }
                }
            }
        }

        void loadIntentAction()
        {
            if (_settings == null)
            {
                // Blocks the UI thread until the server list arrives; the result is cached in
                // _settings, so the request runs only once per page instance.
                _settings = AsyncContext.Run(WebRequestsService.GetIntentActionSettings);
                if (_settings == null)
                {
                    // An empty list stands in for a failed or null response, so later Settings
                    // checks and LINQ calls never see a null container from here.
                    _settings = new IntentActionSettings
                    {
                        Settings = new List<IntentSettings>()
                    };
                }
            }
        }

        private void BluetoothScannerButton_Clicked(object sender, EventArgs e)
        {
            var connectedDevicesList = _bluetoothProvider?.GetConnectedDevicesList();
            if (connectedDevicesList == null || !connectedDevicesList.Any())
            {
                UserDialogs.Instance.Alert(WmsResources.BluetoothIsNotEnabled);
                return;
            }

            using (new Refreshing(ViewModel))
            {
                // Distinct compares the param objects, not the names, so duplicate device names
                // stay unless the type overrides equality.
                var listSources = connectedDevicesList
                    .Select(name => new NewAutoCompletePageParams { Description = name, AssignedValue = name })
                    .Distinct()
                    .ToList();

                Navigation.SmartPush(new NewAutoCompletePage(new NewAutoCompleteViewModel
                {
                    AutoCompleteValue = new ObservableCollectionFast<NewAutoCompletePageParams>(listSources),
                    PageTitle = WmsResources.AvailableDevices,
                    IsScanCode = false,
                    AfterTapped = new Func<object, object>(scannerName =>
                     {
                         // The picker passes back AssignedValue; anything other than a string is
                         // ignored and leaves the setting unchanged.
                         if (scannerName is string name)
                         {
                             Settings.ScannerName = name;
                             BluethoothScannerNameButton.Text = name;
                         }

                         return null;
                     })
                }), true);
            }
        }

        private void ScanActionButton_Clicked(object sender, EventArgs e)
        {
            if (_settings.Settings == null || _settings.Settings.Any() != true)
            {
                UserDialogs.Instance.Alert(WmsResources.CustomizeDirectory);
                return;
            }

            using (new Refreshing(ViewModel))
            {
                // Several settings can share an action with different extras, so actions are
                // de-duplicated before being listed.
                var listSources = _settings.Settings
                    .Select(st => { return st.Action; })
                    .Distinct()
                    .ToList();

                var result = listSources
                    .Select(action => new NewAutoCompletePageParams { Description = action, AssignedValue = action })
                    .ToList();

                Navigation.SmartPush(new NewAutoCompletePage(new NewAutoCompleteViewModel
                {
                    AutoCompleteValue = new ObservableCollectionFast<NewAutoCompletePageParams>(result),
                    PageTitle = WmsResources.IntentAction,
                    IsScanCode = false,
                    AfterTapped = new Func<object, object>(actionName =>
                    {
                        if (actionName is string action)
                        {
                            Settings.ScanIntentAction = action;
                            // An extra only belongs to one action, so choosing a new action clears
                            // the old extra in storage and on the button.
                            Settings.ScanIntentStringExtra = string.Empty; //reset it
                            // _scanAction also filters the extra list, so it must be updated
                            // together with the saved action.
                            ScanActionButton.Text = _scanAction = action;
                            ScanStringButton.Text = WmsResources.IntentStringExtra;
                        }

                        return null;
                    })
                }), true);
            }
        }

        private void ScanStringButton_Clicked(object sender, EventArgs e)
        {
            if (_settings.Settings == null || _settings.Settings.Any() != true)
            {
                UserDialogs.Instance.Alert(WmsResources.CustomizeDirectory);
                return;
            }

            using (new Refreshing(ViewModel))
            {
                // Only extras paired with the current action are offered; with no action chosen,
                // _scanAction is empty and the list is usually empty too.
                var listSources = _settings.Settings
                .Where(st => { return st.Action == _scanAction; })
                .Select(st => { return st.StringExtra; }).ToList();

                var result = listSources
                    .Select(stringExtra => new NewAutoCompletePageParams { Description = stringExtra, AssignedValue = stringExtra })
                    .ToList();

                Navigation.SmartPush(new NewAutoCompletePage(new NewAutoCompleteViewModel
                {
                    AutoCompleteValue = new ObservableCollectionFast<NewAutoCompletePageParams>(result),
                    PageTitle = WmsResources.IntentStringExtra,
                    IsScanCode = false,
                    AfterTapped = new Func<object, object>(stringExtra =>
                     {
                         if (stringExtra is string intentStringExtra)
                         {
                             Settings.ScanIntentStringExtra = intentStringExtra;
                             ScanStringButton.Text = intentStringExtra;
                         }

                         return null;
                     })
                }), true);
            }
        }
    }
}
