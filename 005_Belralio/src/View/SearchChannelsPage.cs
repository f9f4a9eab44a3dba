/*
 * Presents the channel list page in its search-channels mode, starting from the current channel
 * code.
 */
using Common;
using Belralio;
using Belralio.ViewModel;
using MR.Gestures;
using Plugin.LocalNotifications;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Belralio.View {
    public class SearchChannelsPage : ChannelListPage {
        /// <summary>
        /// The channel code is read from Settings once, when each page is constructed.
        /// </summary>
        public SearchChannelsPage(): base(ChannelViewType.SearchChannels, Settings.CurrentChannelCode) {}
    }
}
