/*
 * Lets the user create or edit one web service URL entry, test the connection and make it the
 * current one. Both constructors run the same setup, which picks the toolbar items and button
 * state from whether the entry is new, current or the default URL. Connecting copies the entries
 * into the view model, picks a client certificate, checks the server, then saves the result to
 * settings and certificate storage before leaving the page. Certificates come from a picker list
 * of .pfx files on iOS or from a file picker elsewhere, and are kept only after a password is
 * entered.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syncfusion.XForms.Buttons;
using Plugin.NetStandardStorage.Implementations;
using Plugin.NetStandardStorage.Abstractions.Interfaces;
using Plugin.CustomFilePicker;
using Acr.UserDialogs;
using Common.CoreStandard.Interfaces;
using Common.CoreStandard.ViewModel;
using Common.CoreStandard.Helpers;
using Common.CoreStandard.Properties;
using Common.CoreStandard.Model;
using Common.CoreStandard.Tools;
using Plugin.Permissions.Abstractions;
using System.Threading.Tasks;
using System.IO;
using Plugin.CustomFilePicker.Abstractions;

namespace Common.CoreStandard.View
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UrlEditPage : UrlEditPageXaml
	{
        readonly Color _connectedColor = Color.FromHex("#77D065");
        /// <summary>
        /// Set by each constructor before setup runs, because setup reads it to decide whether the
        /// delete item is offered.
        /// </summary>
        readonly bool _isNew;
        /// <summary>
        /// Looked up on each access rather than cached, so every read asks the dependency service
        /// again.
        /// </summary>
        ISDKVersionProvider _sdkVersionProvider => DependencyService.Get<ISDKVersionProvider>();

        public UrlEditPage()
        {
            _isNew = true;
            initialize();
        }

        public UrlEditPage(UrlSettingsViewModel.WebServiceURLViewModel viewModel) : base(viewModel)
        {
            _isNew = false;
            initialize();
        }

        protected override void OnLoaded()
        {
            base.OnLoaded();
            // The value ends as it started; assigning empty first makes the setter see a real
            // change and run again with the loaded URL.
            string url = ViewModel.WebServiceUrl;
            ViewModel.WebServiceUrl = string.Empty;
            ViewModel.WebServiceUrl = url;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Rebuilt on each appearance, so the toggles and their bindings are recreated every
            // time the page is shown.
            renderCheckBoxsLayouts();
        }

        void initialize()
		{
			InitializeComponent();
            certificatePicker.SelectedIndexChanged += onCertificateChanged;
            // Compared against the full URL, so a default entry is recognised even when only its
            // short form was typed.
            var isDefaultUrl = ViewModel.FullWebServiceUrl == ApplicationBase.Current.DefaultUrl;
            // Only a non-current entry can be connected with the button or deleted; a current one
            // just shows its connected state.
            if (!ViewModel.IsCurrent)
            {
                ConnectButton.TextColor = (Color)Button.TextColorProperty.DefaultValue;
                ConnectButton.Clicked += (sender, args) =>
                {
                    connect();
                };
                var deleteItem = new ToolbarItem
                {
                    Text = Properties.Resources.Delete,
                    Order = ToolbarItemOrder.Secondary,
                    IconImageSource = "ic_action_discard_white.png"
                };
                deleteItem.Clicked += async (sender, args) =>
                {
                    var answer = await DisplayActionSheet(Properties.Resources.ChooseAction, Properties.Resources.Cancel, null, Properties.Resources.Delete);

                    if (answer == Properties.Resources.Delete)
                    {
                        ViewModel.DeleteCommand.Execute(null);
                        await Navigation.PopAsync();
                    }
                };
                // Deleting is offered only for saved entries that are not the default, since a new
                // entry has nothing stored yet.
                if (!_isNew && !isDefaultUrl)
                    ToolbarItems.Add(deleteItem);
            }
            else
            {
                ConnectButton.Text = Properties.Resources.SuccessfullyConnected;
                ConnectButton.TextColor = Color.White;
                ConnectButton.BackgroundColor = _connectedColor;
            }

            if (isDefaultUrl)
                TitleEntry.IsEnabled = UrlEntry.IsEnabled = ScanButton.IsEnabled = false;

            var item = new ToolbarItem
            {
                Text = Properties.Resources.Back,
                Order = ToolbarItemOrder.Secondary,
                IconImageSource = "accept_white.png"
            };
            // The back item also connects, so leaving this way saves the entry only if the check
            // succeeds.
            item.Clicked += (sender, args) =>
            {
                connect();
            };            
            ToolbarItems.Add(item);
		}

        async void connect()
        {
            // The entry texts are copied in first, so the check and the saved settings use what is
            // on screen.
            ViewModel.Title = TitleEntry.Text;
            ViewModel.WebServiceUrl = UrlEntry.Text;

            ClientCertificate certificate = null;
            // A certificate chosen on this page wins; otherwise the one stored for the full URL is
            // reused, if there is one.
            if (ViewModel.UseClientCertificate)
            {
                if (ViewModel.ClientCertificate != null)
                {
                    certificate = ViewModel.ClientCertificate;
                }
                else
                {
                    var provider = DependencyService.Get<IClientCertificateStorage>();
                    certificate = provider.FindCertificateForService(ViewModel.FullWebServiceUrl);
                }
            }

            // Captured before the check, so the old connection's port is still known after
            // settings are overwritten.
            var prevViewModel = Settings.WebServiceURL;
            var result = await ConnectionHelper.CheckConnection(ViewModel.WebServiceUrl, true, certificate);
            // A null or empty result means the check failed; nothing is saved and the page stays
            // open.
            if (string.IsNullOrEmpty(result))
                return;

            if (prevViewModel.IsSecure)
                EUSignStandardCommon.SignatureManager.SecurityDisconnect(prevViewModel.LocalPort);

            // The returned URL replaces both the setting and the view model value, e.g. a typed
            // host may come back as a complete address.
            Settings.Url = ViewModel.FullWebServiceUrl = result;

            if (certificate != null)
            {
                Settings.UseClientCertificate = true;
                // The certificate is tied to the confirmed URL, not the typed one, before it is
                // stored.
                certificate.ServerUrl = result;
                var provider = DependencyService.Get<IClientCertificateStorage>();
                provider.Save(certificate);
            }
            else
            {
                Settings.UseClientCertificate = false;
            }

            UserDialogs.Instance.Toast(Properties.Resources.SuccessfullyConnected, null);

            // Only a new entry is announced, so listeners can add it to their list once.
            if (_isNew)
                MessagingCenter.Send(ApplicationBase.Current, "UrlAdded", ViewModel);

            ViewModel.IsCurrent = true;

            // Caches are cleared because cached data belongs to the previous server.
            ApplicationBase.Current.ClearAllCaches();

            if (Navigation.NavigationStack.Any())
                Navigation.SmartPop(true);

        }

        void onEntryCompleted(object sender, EventArgs e)
        {
            var entry = (Entry)sender;

            // Pressing return in either entry connects once a URL exists; in an empty title field
            // with no URL, focus moves on to the URL field.
            if (!string.IsNullOrEmpty(UrlEntry.Text))
            {
                entry.Unfocus();
                connect();
            }
            else if (entry == TitleEntry)
                UrlEntry.Focus();
        }

        async void onSpecifyCertificateClicked(object sender, EventArgs e)
        {
            switch (Device.RuntimePlatform)
            {
                // On iOS the .pfx files from the signature storage folder fill the picker, and
                // focusing the picker opens it; the choice arrives through the selection handler.
                case Device.iOS:
                    var fs = new FileSystem();
                    var folder = fs.GetFolderFromPath(EUSignStandardCommon.SignatureManager.GetStorageDirectory());
                    var files = folder.GetFiles().ToList();
                    ViewModel.ClientCertFiles = files.Where(f => f.Name != null && f.Name.EndsWith(".pfx")).ToList();
                    certificatePicker.Focus();
                    break;
                default:
                    // Other platforms need storage permission before the file picker opens; a
                    // refusal or a cancelled pick ends here.
                    var hasPermission =  await PermissionsHelper.CheckAndSetPermission(Permission.Storage);
                    if (!hasPermission) return;
                    var file = await CrossFilePicker.Current.PickFile();
                    if (file == null) return;
                    
                    // The pause happens after the file picker returns and before the password
                    // prompt is shown.
                    await Task.Delay(200);
                    addClientCertificate(file);
                    break;
            }
        }

        void onCertificateChanged(object o, EventArgs eventArgs)
        {
            var index = certificatePicker.SelectedIndex;
            // An index of -1 means no item is selected, so nothing is added.
            if (index < 0)
                return;

            // The index matches the list filled on iOS, as the picker shows that list.
            addClientCertificate(ViewModel.ClientCertFiles[index]);
        }

        void addClientCertificate(IFile file)
        {
            byte[] data;
            // The whole file is read into memory, as the certificate is kept as one base64 string.
            using (var stream = file.Open(FileAccess.Read))
                using (var memoryStream = new MemoryStream())
                {
                    stream.CopyTo(memoryStream);
                    data = memoryStream.ToArray();
                }
            
            if (data == null)
                return;

			addClientCertificate(data, file.Name);
        }

        void addClientCertificate(FileData file)
        {
            addClientCertificate(file.DataArray, file.FileName);
        }

        async void addClientCertificate(byte[] data, string name)
        {
            // A cancelled prompt or an empty password drops the file and leaves any earlier
            // certificate in place.
            var result = await UserDialogs.Instance.PromptAsync(Properties.Resources.SpecifyPassword, null, null,
                                                                null, Properties.Resources.Password, InputType.Password);

            if (!result.Ok || string.IsNullOrEmpty(result.Text))
                return;

            ViewModel.ClientCertificate = new ClientCertificate
            {
                FileName = name,
                RawData = Convert.ToBase64String(data),
                PassPhrase = result.Text,
                ServerUrl = ViewModel.WebServiceUrl
            };
        }

        void onDeleteCertificateClicked(object sender, EventArgs e)
        {
            // Clears both the choice on this page and the copy stored for the full URL, so connect
            // will not find it again.
            ViewModel.ClientCertificate = null;
            var provider = DependencyService.Get<IClientCertificateStorage>();
            provider.Delete(ViewModel.FullWebServiceUrl);

        }

        void renderCheckBoxsLayouts()
        {
            // Clearing first keeps repeated appearances from stacking duplicate labels and
            // toggles.
            InsecureSslLayout.Children.Clear();
            ClientCertificateLayout.Children.Clear();

            var insecureSslLabel = new Label { Text = Properties.Resources.InsecureSSLHander, VerticalOptions = LayoutOptions.CenterAndExpand };
            InsecureSslLayout.Children.Add(insecureSslLabel);
            var clientCertificateLabel = new Label { Text = Properties.Resources.ClientCertificate, VerticalOptions = LayoutOptions.CenterAndExpand };
            ClientCertificateLayout.Children.Add(clientCertificateLabel);

            // Android KitKat gets plain switches, while other platforms get rounded checkboxes.
            if (Device.RuntimePlatform == Device.Android && _sdkVersionProvider.IsKitkat)
            {
                var insecureSslSwitch = new Switch { HorizontalOptions = LayoutOptions.StartAndExpand };
                // The binding uses the view model property name as a string, so a renamed property
                // would break silently.
                insecureSslSwitch.SetBinding(Switch.IsToggledProperty, "UseInsecureSSLHander");
                InsecureSslLayout.Children.Add(insecureSslSwitch);

                var clientCertificateSwitch = new Switch { HorizontalOptions = LayoutOptions.StartAndExpand };
                clientCertificateSwitch.SetBinding(Switch.IsToggledProperty, "UseClientCertificate");
                ClientCertificateLayout.Children.Add(clientCertificateSwitch);
            }
            else
            {
                var insecureSslCheckBox = new SfCheckBox { HorizontalOptions = LayoutOptions.StartAndExpand, CornerRadius = 5d };
                insecureSslCheckBox.SetBinding(ToggleButton.IsCheckedProperty, "UseInsecureSSLHander");
                InsecureSslLayout.Children.Add(insecureSslCheckBox);

                var clientCertificateCheckBox = new SfCheckBox { HorizontalOptions = LayoutOptions.StartAndExpand, CornerRadius = 5d };
                clientCertificateCheckBox.SetBinding(ToggleButton.IsCheckedProperty, "UseClientCertificate");
                ClientCertificateLayout.Children.Add(clientCertificateCheckBox);
            }
        }
    }
}
