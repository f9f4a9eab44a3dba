/*
 * Holds one hub list's data and pages its hubs through ListRepository. SetModel copies a HubList
 * into the properties, splitting its tags into channel and hashtag collections, while the Name and
 * Icon setters also update Title and IconUrl. RemoveCommand and
 * ChangeNotificationsSubscriptionState call the server after user interaction and send ListRemoved
 * or flip the flag only when the request handler reports no error. LoadPrevious and LoadNext fetch
 * hubs around a time for the current channel.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Common.CoreStandard.Helpers;
using Common.CoreStandard.Tools;
using Common.CoreStandard.Tools.RequestHandling;
using Belralio.Model;
using Belralio.Repository;
using Belralio.Resources;
using Xamarin.Forms;

namespace Belralio.ViewModel
{
    /// <summary>
    /// A hub list: its row in the lists, its settings (channels and hashtags) and the feed of its
    /// hubs.
    /// </summary>
    public class HubListViewModel : HubFeedViewModel
    {
        private int _id;
        private string _name;
        private string _info;
        private string _icon;
        private string _iconUrl;
        private string _source;
        private string _configurationWidgetId;
        private ObservableCollection<ListTag> _channels;
        private ObservableCollection<ListTag> _tags;
        private bool _isSubscripted;
        private bool _isNotificationSubscribed;
        private Command _removeCommand;

        public int Id
        {
            get => _id;
            set => SetPropertyChanged(ref _id, value);
        }

        public string Name
        {
            get => _name;
            set
            {
                SetPropertyChanged(ref _name, value);
                // Title follows the name, replacing the default List title set by the constructor.
                Title = value;
            }
        }

        public string Info
        {
            get => _info;
            set => SetPropertyChanged(ref _info, value);
        }

        public string Icon
        {
            get => _icon;
            set
            {
                SetPropertyChanged(ref _icon, value);
                // An empty icon falls back to the local profile.png; otherwise the name is passed
                // through GetContentFileUrl.
                IconUrl = string.IsNullOrEmpty(_icon) ? "profile.png" : _icon.GetContentFileUrl();
            }
        }

        public string IconUrl
        {
            get => _iconUrl;
            set => SetPropertyChanged(ref _iconUrl, value);
        }

        /// <summary>
        /// "C" marks a list that cannot be edited here.
        /// </summary>
        public string Source
        {
            get => _source;
            set => SetPropertyChanged(ref _source, value);
        }

        public string ConfigurationWidgetId
        {
            get => _configurationWidgetId;
            set => SetPropertyChanged(ref _configurationWidgetId, value);
        }

        public ObservableCollection<ListTag> Channels
        {
            get => _channels;
            set => SetPropertyChanged(ref _channels, value);
        }

        public ObservableCollection<ListTag> Tags
        {
            get => _tags;
            set => SetPropertyChanged(ref _tags, value);
        }

        public bool IsSubscripted
        {
            get => _isSubscripted;
            set => SetPropertyChanged(ref _isSubscripted, value);
        }

        public bool IsNotificationSubscribed
        {
            get => _isNotificationSubscribed;
            // A plain setter: unlike in ChatViewModel, setting it calls no server;
            // ChangeNotificationsSubscriptionState does that.
            set => SetPropertyChanged(ref _isNotificationSubscribed, value);
        }

        public Command RemoveCommand => _removeCommand ?? (_removeCommand = new Command(async () =>
        {
            // The list's name is shown in the question; declining makes no request.
            if (!await UserDialogs.Instance.ConfirmAsync(BelralioResources.DeleteQuestion, Name, BelralioResources.Yes, BelralioResources.No))
                return;
            var result = await ListRepository.Remove(Id);
            // A null result sends no ListRemoved and skips the request handler.
            if (result != null && !RequestHandler.HandleRequestResult(new RequestHandlingParameters { RequestResult = result }).HasError)
                MessagingCenter.Send(this, "ListRemoved");
        }));

        public HubListViewModel()
        {
            Title = BelralioResources.List;
        }

        public HubListViewModel(int id) : this()
        {
            Id = id;
        }

        /// <summary>
        /// The tags of the list are split into its channels and its hashtags.
        /// </summary>
        public void SetModel(HubList list)
        {
            Id = list.Id;
            Name = list.Name;
            Info = list.Info;
            Icon = list.Icon;
            Source = list.Source;
            ConfigurationWidgetId = list.ConfigurationWidgetId;
            var tags = list.Tags ?? new List<ListTag>();
            // A tag with both a channel code and a hashtag lands in both collections, and one with
            // neither in none; a null tag list gives two empty collections.
            Channels = new ObservableCollection<ListTag>(tags.Where(tag => !string.IsNullOrEmpty(tag.ChannelCode)));
            Tags = new ObservableCollection<ListTag>(tags.Where(tag => !string.IsNullOrEmpty(tag.Hashtag)));
            IsSubscripted = list.IsSubscripted;
            // Set through the plain property, so loading the model calls no server.
            IsNotificationSubscribed = list.IsNotificationSubscribed;
        }

        /// <summary>
        /// Turns the notifications on new hubs of the list on or off; the flag flips only on success.
        /// </summary>
        public async Task<bool> ChangeNotificationsSubscriptionState()
        {
            // Read before the await, so the request uses the channel that was current when it
            // started.
            var channelCode = Settings.CurrentChannelCode;
            var loading = UserDialogs.Instance.Loading(BelralioResources.Wait);
            // The current flag picks the direction: a subscribed list is unsubscribed, and the
            // other way round.
            var state = await (IsNotificationSubscribed
                ? ListRepository.UnSubscribeNotifications(Id, channelCode)
                : ListRepository.SubscribeNotifications(Id, channelCode));
            loading.Hide();
            // The handler gets the result even when it is null.
            var result = RequestHandler.HandleRequestResult(new RequestHandlingParameters { RequestResult = state });
            if (state != null && !result.HasError)
                IsNotificationSubscribed = !IsNotificationSubscribed;
            return state?.Success == true;
        }

        protected override async Task<IEnumerable<HubViewModel>> LoadPrevious(DateTime dateTime)
        {
            // The page check works as in ChatViewModel.LoadPrevious: page size 0 or a full page
            // gives true, and a null hub list leaves HasMoreData unchanged.
            var requestResult = await ListRepository.GetPreviousHubs(Id, dateTime, Settings.CurrentChannelCode, null);
            if (requestResult?.Hubs != null)
                HasMoreData = requestResult.PageSize == 0 || requestResult.PageSize == requestResult.Hubs.Count;
            return GetHubViewModels(requestResult?.Hubs);
        }

        protected override async Task<IEnumerable<HubViewModel>> LoadNext(DateTime dateTime)
        {
            // Loading newer hubs never changes HasMoreData.
            var requestResult = await ListRepository.GetNextHubs(Id, dateTime, Settings.CurrentChannelCode, null);
            return GetHubViewModels(requestResult?.Hubs);
        }
    }
}
