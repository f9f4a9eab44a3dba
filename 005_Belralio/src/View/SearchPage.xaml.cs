/*
 * Builds the search screen as a parent page holding a channel search page and a hub search page.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Belralio.View
{
    public partial class SearchPage : SearchPageXaml
    {
        public SearchPage()
        {
            InitializeComponent();

            Children.Add(new SearchChannelsPage());
            // The hub page gets an icon only on iOS; other platforms get null.
            Children.Add(new SearchHubPage() { Icon = (Device.RuntimePlatform == "iOS" ? "hubs.png" : null) });
        }
    }
}
