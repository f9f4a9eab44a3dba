/*
 * Hub search feed that also looks for a channel matching the search text. Changing SearchString
 * replaces Elements with an empty collection. TryFoundChannel removes "#" and asks the server for
 * channel details, and the Channel setter copies the code, name and icon URL into bindable
 * properties or clears them. LoadPrevious and LoadNext search for hubs older or newer than a date
 * using the same text, and OpenChannelCommand broadcasts "OpenChannelAction" with the found code.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Common.CoreStandard;
using Belralio.Repository;
using Belralio.Resources;
using Common.CoreStandard.Helpers;
using Xamarin.Forms;

namespace Belralio.ViewModels
{
    using Belralio.ViewModel;
    using Model;
    using Common.CoreStandard.Tools;

    public class SearchHubsViewModel : HubFeedViewModel
    {
        string _searchString;
        string _channelCode;
        string _channelName;
        string _channelIconUrl;
        bool _channelFound;
        ChannelDetails _channel;
        Command _openChannelCommand;

        public string NoSearchResultText
        {
            get { return string.Format(BelralioResources.NoSearchResult, SearchString); }
        }

        public string SearchString
        {
            get { return _searchString; }
            set {
                SetPropertyChanged(ref _searchString, value);

                // Each assignment creates a new empty collection and drops earlier results, even
                // when the text is unchanged.
                Elements = new ObservableCollectionFast<HubViewModel>();
            }
        }

        public string ChannelCode
        {
            get { return _channelCode; }
            set
            {
                // ChannelFound follows whether the code is non-empty and is set before the code
                // itself.
                ChannelFound = !string.IsNullOrEmpty(value);
                SetPropertyChanged(ref _channelCode, value);
            }
        }

        public string ChannelName
        {
            get { return _channelName; }
            set { SetPropertyChanged(ref _channelName, value); }
        }

        public string ChannelIconUrl
        {
            get { return _channelIconUrl; }
            set { SetPropertyChanged(ref _channelIconUrl, value); }
        }

        public bool ChannelFound
        {
            get { return _channelFound; }
            set { SetPropertyChanged(ref _channelFound, value); }
        }

        public ChannelDetails Channel
        {
            get { return _channel; }
            set
            {
                _channel = value;

                // A null channel or one with no code clears the bound values; setting ChannelCode
                // to null already turns ChannelFound off.
                if (string.IsNullOrEmpty(_channel?.Code))
                {
                    ChannelIconUrl = ChannelName = ChannelCode = null;
                    ChannelFound = false;

                    return;
                }

                ChannelCode = _channel.Code;
                ChannelName = _channel.Name;
                // Same icon fallback as ChannelTypeViewModel: an empty icon gives "profile.png".
                ChannelIconUrl = string.IsNullOrEmpty(_channel.Icon) ? "profile.png" : _channel.Icon.GetContentFileUrl();
                ChannelFound = true;
            }
        }

        public Command OpenChannelCommand => _openChannelCommand ?? (_openChannelCommand = new Command(() =>
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                MessagingCenter.Send(ApplicationBase.Current, "OpenChannelAction", ChannelCode);
            });
        }));

        public SearchHubsViewModel()
        {
            Title = BelralioResources.Hubs;
        }

		public async Task TryFoundChannel()
		{
			// An empty search clears any channel found earlier.
			if (string.IsNullOrEmpty(SearchString))
			{
				Channel = null;
				return;
			}

			// Every "#" is removed, so "#news" is looked up as "news".
			var searchString = SearchString.Replace("#", string.Empty);
			// Settings.CurrentChannel must be set, because its Code is read without a null check.
			Channel = await ChannelsRepository.GetChannelDetails(Settings.CurrentChannel.Code, searchString);
		}

		protected async override Task<IEnumerable<HubViewModel>> LoadPrevious(System.DateTime dateTime)
        {
            HubsRequestResult hubsRequestResult;
            hubsRequestResult = await HubsRepository.SearchPreviousHubs(dateTime, SearchString);

			if (hubsRequestResult.Hubs != null)
			{
				// PageSize 0 keeps paging on; otherwise paging continues only after a full page.
				// With PageSize 20, 20 hubs keep it on and 7 turn it off. Null Hubs leave
				// HasMoreData unchanged.
				HasMoreData = (hubsRequestResult.PageSize == 0 || hubsRequestResult.PageSize == hubsRequestResult.Hubs.Count);
			}

			return GetHubViewModels(hubsRequestResult.Hubs);
        }

        protected async override Task<IEnumerable<HubViewModel>> LoadNext(System.DateTime dateTime)
        {
            var hubsRequestResult = await HubsRepository.SearchNextHubs(dateTime, SearchString);

            // Unlike LoadPrevious, this leaves HasMoreData unchanged.
            return GetHubViewModels(hubsRequestResult.Hubs);
        }
    }
}
