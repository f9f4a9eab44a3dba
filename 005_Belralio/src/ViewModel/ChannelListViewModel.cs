/*
 * Paged channel list that runs one of four server queries chosen by Target: the followers of a
 * channel, the channels it follows, channels of a fixed type, or a free search. Only LoadPrevious
 * fetches data; LoadNext always yields an empty list. Results become view models taken from the
 * shared IChannelViewModelFactory and refreshed with the new model. LoadChannelTypes separately
 * fills ChannelTypes with the types sorted by Sort, leaving out those whose Sort is 0.
 */
using Common.CoreStandard.Repository;
using Common.CoreStandard.Tools;
using Belralio.Factory;
using Belralio.Model;
using Belralio.Repository;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;
using Common.CoreStandard.ViewModel;

namespace Belralio.ViewModel
{
    public class ChannelListViewModel : FeedViewModelBase<int, ChannelViewModel>
    {
        string _searchString;
        bool _searchEnabled;

        public ChannelViewType Target { get; set; }
        /// <summary>
        /// The channel whose followers or following are listed; Settings.CurrentChannelCode is a
        /// separate value that is also passed to every query.
        /// </summary>
        public string CurrentChannelCode { get; set; }
        public string FixedChannelTypeId { get; set; }

        public ObservableCollectionFast<ChannelTypeViewModel> ChannelTypes { get; set; }

        public string SearchString
        {
            get
            {
                return _searchString;
            }

            set
            {
                SetPropertyChanged(ref _searchString, value);
                // Changing the search text turns paging back on, so a new search can load after an
                // earlier one ran out of pages.
                HasMoreData = true;
            }
        }

        public bool SearchEnabled
        {
            get { return _searchEnabled; }
            set { SetPropertyChanged(ref _searchEnabled, value); }
        }

        public ObservableCollectionFast<ChannelViewModel> Channels { get; set; }

        public ChannelListViewModel()
        {
            // Elements and Channels refer to one collection, so the paging in the base class fills
            // the collection the page binds to.
            Elements = Channels = new ObservableCollectionFast<ChannelViewModel>();
            ChannelTypes = new ObservableCollectionFast<ChannelTypeViewModel>();
        }

        public async Task LoadChannelTypes()
        {
            var channelTypes = new List<ChannelTypeViewModel>();

            var types = await ChannelsRepository.GetTypes();

            if (types != null)
            {
                var sortedTypes = types.OrderBy(type => type.Sort);

                foreach (var type in sortedTypes)
                {
                    // Types are ordered ascending and any with Sort 0 are dropped.
                    if (type.Sort != 0)
                    {
                        channelTypes.Add(new ChannelTypeViewModel(type));
                    }
                }
            }

            // Replaces the contents in one step; a null response leaves the collection empty.
            ChannelTypes.Reset(channelTypes);
        }

        protected async override Task<IEnumerable<ChannelViewModel>> LoadPrevious(int followersQt)
        {
            Task<ChannelsRequestResult> requestResult = null;

            var currentChannelCode = Settings.CurrentChannelCode;

            // The key passed in is not used by any query; pages are located by Elements.Count
            // instead.
            switch (Target)
            {
                case ChannelViewType.Followers:
                    requestResult = ChannelsRepository.GetFollowers(CurrentChannelCode, currentChannelCode);
                    break;
                case ChannelViewType.Following:
                    requestResult = ChannelsRepository.GetFollowing(CurrentChannelCode, currentChannelCode);
                    break;
                case ChannelViewType.ChannelType:
                    // Elements.Count is the offset: with 20 channels loaded, the request starts
                    // after those 20.
                    requestResult = ChannelsRepository.GetChannels(currentChannelCode, Elements.Count, SearchString, FixedChannelTypeId);
                    break;
                case ChannelViewType.SearchChannels:
                    requestResult = ChannelsRepository.GetChannels(currentChannelCode, Elements.Count, SearchString);
                    break;
            }

            // A Target outside the four cases yields null rather than an empty list.
            if (requestResult == null)
            {
                return null;
            }

            var result = await requestResult;
            var channels = result.Channels;
            if (channels != null)
            {
                // More pages are expected only after a full page: with PageSize 20, 20 channels
                // keep HasMoreData true, while 13 or zero channels turn it off. A null channel
                // list leaves it unchanged.
                HasMoreData = result.PageSize == channels.Count && channels.Any();
            }
            return getViewModels(result.Channels);
        }

        protected override Task<IEnumerable<ChannelViewModel>> LoadNext(int followersQt)
        {
            return Task.FromResult<IEnumerable<ChannelViewModel>>(new List<ChannelViewModel>());
        }

        protected override int GetFirstKeyValue()
        {
            // The first key and the last key both come from the last element's FollowersQt, and
            // both are 0 when the list is empty.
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

        static IEnumerable<ChannelViewModel> getViewModels(IEnumerable<Channel> channels)
        {
            var viewModels = new List<ChannelViewModel>();
            var factory = DependencyService.Get<IChannelViewModelFactory>();

            // A null channel list yields an empty result.
            foreach (var channel in channels ?? new List<Channel>())
            {
                var viewModel = factory.GetViewModel(channel.Code);
                // The view model comes from the factory by channel code and is then updated from
                // the fresh channel data.
                viewModel.SetModel(channel);
                viewModels.Add(viewModel);
            }
            return viewModels;
        }
    }
}
