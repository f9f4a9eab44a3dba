using Common.CoreStandard.ViewModel;
using Xamarin.Forms;
using AppResources = Common.CoreStandard.Properties.Resources;
using Xamarin.Forms.Xaml;

namespace Common.CoreStandard.View
{
    /// <summary>
    /// The saved web-service addresses; a tap edits one, the toolbar adds one when the application allows it.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UrlSettingsPage : UrlSettingsPageXaml
    {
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
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            ViewModel.Reload(_editedUrl);
            _editedUrl = null;
        }

        async void onUrlTapped(object sender, ItemTappedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
            if (e.Item is UrlSettingsViewModel.WebServiceURLViewModel url)
            {
                _editedUrl = url;
                await Navigation.PushAsync(new UrlEditPage(url));
            }
        }
    }

    public class UrlSettingsPageXaml : BaseContentPage<UrlSettingsViewModel>
    {
    }
}
