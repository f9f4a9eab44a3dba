/*
 * Builds the menu page's channel list from the view model's user channels. The constructor
 * subscribes to changes in that collection, and each change clears the channel section and adds
 * one cell per channel.
 */
using System.Collections.Generic;
using Belralio.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Belralio.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuPage : MenuPageXaml
    {
        public MenuPage()
        {
            InitializeComponent();
            // On UWP the background color is left unchanged, and every other platform gets this
            // fixed color.
            if (Device.RuntimePlatform != Device.UWP)
            {
                BackgroundColor = Color.FromHex("#FF142233");
            }
            ViewModel.UserChannels.CollectionChanged += UserChannelsCollectionChanged;
        }

        protected void UserChannelsCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            // Every change, whatever its kind, clears and rebuilds the whole section, so the cells
            // follow the order of ViewModel.UserChannels.
            ChannelsSection.Clear();
            // The list is replaced rather than cleared, so it holds only the views for the current
            // channels.
            UserChannelViews = new List<UserChannelView>();
            foreach (var channel in ViewModel.UserChannels)
            {
                var viewCell = new ViewCell();
                var userChannelView = new UserChannelView(channel, OnChannelSelected);
                UserChannelViews.Add(userChannelView);
                viewCell.View = userChannelView;
                ChannelsSection.Add(viewCell);
            }
        }
    }

    public class MenuPageXaml : MenuPageBase
    {
        public MenuPageXaml()
        {
            Title = Belralio.Resources.BelralioResources.Menu;
        }
    }
}
