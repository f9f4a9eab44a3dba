/*
 * Lists the saved web-service addresses and opens an editor on tap. The add and secure-gateway
 * toolbar buttons appear only when the application's flags allow them. A plain address is
 * remembered in _editedUrl, so Reload receives the edited entry when the list reappears. A secure
 * address opens SecureConnectionPage instead. The field is cleared after each reload, so it
 * applies once.
 */
using Common.CoreStandard.ViewModel;
using Xamarin.Forms;
using AppResources = Common.CoreStandard.Properties.Resources;
using Xamarin.Forms.Xaml;

namespace Common.CoreStandard.View
{
    /// <summary>
    /// The saved web-service addresses; a tap edits one (a secure connection on its page), the toolbar adds one or a
    /// secure connection when the application allows it.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UrlSettingsPage : UrlSettingsPageXaml
    {
        /// <summary>
        /// Set just before UrlEditPage opens; null on first display and after each reload.
        /// </summary>
        UrlSettingsViewModel.WebServiceURLViewModel _editedUrl;

        public UrlSettingsPage()
        {
            InitializeComponent();

            if (ApplicationBase.Current.ShowAddUrlButton)
            {
                ToolbarItems.Add(new ToolbarItem
                {
                    Text = AppResources.AddNew,
                    IconImageSource = ApplicationBase.Current.AddConnectionIcon,
                    Command = new Command(async () => await Navigation.PushAsync(new UrlEditPage()))
                });
            }

            if (ApplicationBase.Current.ShowAddSecureConnection)
            {
                ToolbarItems.Add(new ToolbarItem
                {
                    Text = AppResources.SecureGateway,
                    IconImageSource = ApplicationBase.Current.AddSecureConnectionIcon,
                    Command = new Command(async () => await Navigation.PushAsync(new SecureConnectionPage()))
                });
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Receives null when nothing was edited, such as on first display or after returning
            // from an add or secure page.
            ViewModel.Reload(_editedUrl);
            _editedUrl = null;
        }

        async void onUrlTapped(object sender, ItemTappedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
            // Clearing SelectedItem above lets the same row be tapped again; items of other types
            // are ignored.
            if (e.Item is UrlSettingsViewModel.WebServiceURLViewModel url)
            {
                if (url.IsSecure)
                {
                    // The secure connection page saves the address itself.
                    await Navigation.PushAsync(new SecureConnectionPage(url));
                    // Leaves _editedUrl null, so the next reload gets no edited entry.
                    return;
                }

                _editedUrl = url;
                await Navigation.PushAsync(new UrlEditPage(url));
            }
        }
    }

    public class UrlSettingsPageXaml : BaseContentPage<UrlSettingsViewModel>
    {
    }
}
