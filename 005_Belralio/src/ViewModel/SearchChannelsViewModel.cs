/*
 * Channel list that shows the channels the current channel follows when the search string is
 * empty, and otherwise loads search results from the channels repository. Only backward paging
 * loads anything, because LoadNext always yields an empty list. Channels are wrapped into view
 * models by a factory taken from DependencyService, and the follower count serves as the feed key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Common.CoreStandard.Tools;
using Belralio.Model;
using Belralio.Factory;
using Belralio.Repository;
using Belralio.Resources;
using Xamarin.Forms;
using Common.CoreStandard.ViewModel;

namespace Belralio.ViewModel
{
    public class SearchChannelsViewModel : FeedViewModelBase<int, ChannelViewModel>
    {
        private string _searchString;

        public string FixedChannelTypeId { get; set; }

        public string SearchString
        {
            get
            {
                return _searchString;
            }
            set
            {
                SetPropertyChanged(ref _searchString, value);
            }
        }

        public ObservableCollectionFast<ChannelViewModel> SearchingChannels { get; set; }

        public ObservableCollectionFast<ChannelViewModel> FollowingChannels { get; set; }

        public SearchChannelsViewModel()
        {
            Title = BelralioResources.Channels;
            SearchingChannels = new ObservableCollectionFast<ChannelViewModel>();
            // Elements is the collection the feed base appends to, so this shared assignment makes
            // loaded items appear in FollowingChannels.
            Elements = FollowingChannels = new ObservableCollectionFast<ChannelViewModel>();
        }

        protected override async Task<IEnumerable<ChannelViewModel>> LoadPrevious(int followersQt)
        {
            if (string.IsNullOrEmpty(SearchString))
            {
                // The following list loads only once: after it has items, every further page
                // request returns nothing.
                if (FollowingChannels.Count > 0)
                {
                    return new List<ChannelViewModel>();
                }
                var channelCode = Settings.CurrentChannelCode;
                // The current channel code is passed as both arguments.
                var channelsRequestResult = await ChannelsRepository.GetFollowing(channelCode, channelCode); // сам себе
                return channelsRequestResult != null ? GetViewModels(channelsRequestResult.Channels) : new List<ChannelViewModel>();
            }

            // The request carries the number of items already in Elements (for example 30 after
            // one page of 30), along with the search text and FixedChannelTypeId.
            var result = await ChannelsRepository.GetChannels(Settings.CurrentChannelCode, Elements.Count, SearchString, FixedChannelTypeId);

            return result != null ? GetViewModels(result.Channels) : new List<ChannelViewModel>();
        }

        protected override Task<IEnumerable<ChannelViewModel>> LoadNext(int followersQt)
        {
            return Task.FromResult<IEnumerable<ChannelViewModel>>(new List<ChannelViewModel>());
        }

        /// <summary>
        /// Both key getters return the follower count of the last element, or 0 when the list is
        /// empty.
        /// </summary>
        protected override int GetFirstKeyValue()
        {
            return Elements.LastOrDefault()?.FollowersQt ?? 0;
        }

        protected override int GetLastKeyValue()
        {
            return Elements.LastOrDefault()?.FollowersQt ?? 0;
        }

        protected override int GetKeyValue(ChannelViewModel element)
        {
            return element.FollowersQt;
        }

        private static IEnumerable<ChannelViewModel> GetViewModels(IEnumerable<Channel> channels)
        {
            var viewModels = new List<ChannelViewModel>();
            var factory = DependencyService.Get< IChannelViewModelFactory>();

            // A null channel list gives an empty result instead of throwing.
            foreach (var channel in channels ?? new List<Channel>())
            {
                // The factory is asked for a view model by channel code first, and that view model
                // is then filled from the model through SetModel.
                var channelViewModel = factory.GetViewModel(channel.Code);
                channelViewModel.SetModel(channel);
                viewModels.Add(channelViewModel);
            }
            return viewModels;
        }
    }
}
