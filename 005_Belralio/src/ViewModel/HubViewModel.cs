/*
 * Models a single hub, shown both as a feed entry and as a chat whose messages page through the
 * timeline base by time. SetHub copies a hub model into notifying properties whose setters derive
 * icon URLs, colours, rehub eligibility and the fields of the re-shared source hub. Messages use
 * HubId as the chat id; SendMessage shows a message at once and later patches in the server's id
 * and time. Commands post navigation and share requests through MessagingCenter or call the
 * repositories for favorites. Equality and hashing use HubId alone.
 */
using Common.CoreStandard;
using Common.CoreStandard.Helpers;
using Belralio.Factory;
using Belralio.Model;
using Belralio.Repository;
using Belralio.Resources;
using Belralio.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;

namespace Belralio.ViewModel
{
    /// <summary>
    /// Time satisfies ITimeEntity by returning TimeStamp, and IsAwaitingMessageResult serves
    /// IAwaitingMessageSender during sends.
    /// </summary>
    public class HubViewModel : TimelineViewModelBase<MessageViewModel>, ITimeEntity, IAwaitingMessageSender
    {
        #region public properties

        private string _hubId;

        /// <summary>
        /// Hub Id
        /// </summary>
        public string HubId
        {
            get
            {
                return _hubId;
            }
            set
            {
                SetPropertyChanged(ref _hubId, value);
            }
        }




        private string _description;

        /// <summary>
        /// Description
        /// </summary>
        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                SetPropertyChanged(ref _description, value);
            }
        }




        private string _iconUrl;

        /// <summary>
        /// Icon Url
        /// </summary>
        public string IconUrl
        {
            get
            {
                return _iconUrl;
            }
            set
            {
                SetPropertyChanged(ref _iconUrl, value);
            }
        }

        /// <summary>
        /// Avatar background color
        /// </summary>
        public string AvatarColor { get; set; }

        /// <summary>
        /// SourceHubId is filled by the SourceHub setter, so a set id means the colour is read from
        /// that source hub; otherwise the result is null.
        /// </summary>
        public string SourceAvatarColor
        {
            get
            {
                if (!String.IsNullOrEmpty(SourceHubId))
                {
                    return SourceHub.AvatarColor;
                }
                return null;
            }
        }

        private string _icon;

        /// <summary>
        /// Icon
        /// </summary>
        public string Icon
        {
            get
            {
                return _icon;
            }
            set
            {
                SetPropertyChanged(ref _icon, value);
                // Every Icon change rewrites IconUrl: a null or empty icon falls back to the local
                // "profile.png", and anything else goes through GetContentFileUrl.
                IconUrl = String.IsNullOrEmpty(_icon) ? "profile.png" : _icon.GetContentFileUrl();
            }
        }

        /// <summary>
        /// Recomputed whenever IsRehubed is set; as a plain auto property it raises no change
        /// notification of its own.
        /// </summary>
        public bool CanBeRehubed { get; set; }




        private string _channelName;

        /// <summary>
        /// Channel Name
        /// </summary>
        public string ChannelName
        {
            get
            {
                return _channelName;
            }
            set
            {
                SetPropertyChanged(ref _channelName, value);
            }
        }




        private string _channelCode;

        /// <summary>
        /// Channel Code
        /// </summary>
        public string ChannelCode
        {
            get
            {
                return _channelCode;
            }
            set
            {

                SetPropertyChanged(ref _channelCode, value);
            }
        }




        private DateTime _timeStamp;

        /// <summary>
        /// Time Stamp
        /// </summary>
        public DateTime TimeStamp
        {
            get
            {
                return _timeStamp;
            }
            set
            {
                SetPropertyChanged(ref _timeStamp, value);
            }

        }




        private string _hubType;

        /// <summary>
        /// Hub Type
        /// </summary>
        public string HubType
        {
            get
            {
                return _hubType;
            }
            set
            {
                SetPropertyChanged(ref _hubType, value);
            }
        }




        private bool _isFavorite;

        /// <summary>
        /// Is hub in Favorites
        /// </summary>
        public bool IsFavorite
        {
            get
            {
                return _isFavorite;
            }
            set
            {
                SetPropertyChanged(ref _isFavorite, value);
                // Setting IsFavorite also picks the icon name and colour. The two colours are the
                // same on/off pair used by CommentsColor and ShareColor.
                FavoriteIconSource = value ? "favorite.png" : "notfavorite.png";
                FavoriteColor = value ? Color.FromHex("#008c2e") : Color.FromHex("#787878");
            }
        }



        private DateTime _favoriteTimeStamp;

        /// <summary>
        /// Marked as Favorite TimeStamp
        /// </summary>
        public DateTime FavoriteTimeStamp
        {
            get
            {
                return _favoriteTimeStamp;
            }
            set
            {
                SetPropertyChanged(ref _favoriteTimeStamp, value);
            }
        }

        /// <summary>
        /// Write-only: the value is not stored. It only chooses CommentsColor, using the same
        /// on/off colours as IsFavorite.
        /// </summary>
        public bool HasComments
        {
            set
            {
                CommentsColor = value ? Color.FromHex("#008c2e") : Color.FromHex("#787878");
            }
        }

        private bool _isRehubed;

        public bool IsRehubed
        {
            get
            {
                return _isRehubed;
            }
            set
            {
                // A hub that is not rehubed and belongs to the current channel, or whose source
                // hub does, cannot be rehubed and gets the disabled colour. A rehubed hub stays
                // rehubable, which keeps ChangeSharedStatus available to send "UnshareAction".
                // Example: with ChannelCode equal to the current code, a value of false gives
                // CanBeRehubed false, and the same hub with true gives true. This comparison is
                // case-sensitive, unlike the upper-cased match in HubFeedViewModel.
                if (!value && (string.Equals(ChannelCode, Settings.CurrentChannelCode) || (SourceHub != null && string.Equals(SourceHub.ChannelCode, Settings.CurrentChannelCode))))
                {
                    CanBeRehubed = false;
                    ShareColor = Color.FromHex("#d0d0d0");
                }
                else
                {
                    CanBeRehubed = true;
                    ShareColor = value ? Color.FromHex("#008c2e") : Color.FromHex("#787878");
                }
                // The notification for IsRehubed fires after CanBeRehubed and ShareColor are
                // updated, so listeners reacting to it read the new values.
                SetPropertyChanged(ref _isRehubed, value);
                ShareIconSource = value ? "shared.png" : "share.png";
            }
        }



        private Hub _sourceHub;

        /// <summary>
        /// Origin Hub, if _mode_ is **Repost**
        /// </summary>
        public Hub SourceHub
        {
            get
            {
                return _sourceHub;
            }
            set
            {
                // A null source is ignored, so assigning null never clears source fields left from
                // an earlier hub.
                if (value == null)
                    return;
                // The source fields below are copied from the new hub at this moment; later
                // changes to that hub object are not copied again.
                SetPropertyChanged(ref _sourceHub, value);
                SourceIcon = _sourceHub.Icon;
                SourceChannelCode = _sourceHub.ChannelCode;
                SourceChannelName = _sourceHub.ChannelName;
                SourceTimeStamp = _sourceHub.TimeStamp;
                SourceDescription = _sourceHub.Description;
                SourceHubId = _sourceHub.Id;
            }
        }


        private string _subscibeButtonImage = null;

        public string SubscribeButtonImage
        {
            get
            {
                // While the backing field is null, each read recomputes the image from the
                // channel's subscription state. An assigned value is used instead until it is
                // reset to null.
                return _subscibeButtonImage ?? calculateSubscriptionButtonImage();
            }
            set
            {
                SetPropertyChanged(ref _subscibeButtonImage, value);
            }
        }



        private FormattedString _context;

        public FormattedString Context
        {
            get
            {
                // Built once on first read from ChannelName and then cached. Later ChannelName
                // changes do not rebuild it unless Context is set, for example to null.
                if (_context != null)
                    return _context;
                var fontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
                _context = new FormattedString();
                // Two spans: the channel name in bold, then a space and the shared-hub text, both
                // at the small named font size for a Label.
                _context.Spans.Add(new Span { Text = ChannelName, FontSize = fontSize, FontAttributes = FontAttributes.Bold, });
                _context.Spans.Add(new Span { Text = " " + BelralioResources.HasSharedHub, FontSize = fontSize });
                return _context;
            }
            set
            {
                _context = value;
            }
        }

        public bool IsDecriptionVisible
        {
            get
            {
                return _isDecriptionVisible;
            }
            set
            {
                SetPropertyChanged(ref _isDecriptionVisible, value);
            }
        }




        private string _sourceDescription;

        /// <summary>
        /// Origin Hub Description
        /// </summary>
        public string SourceDescription
        {
            get
            {
                return _sourceDescription;
            }
            set
            {
                SetPropertyChanged(ref _sourceDescription, value);
            }
        }




        private string _sourceIconUrl;

        /// <summary>
        /// Origin Hub Icon Url
        /// </summary>
        public string SourceIconUrl
        {
            get
            {
                return _sourceIconUrl;
            }
            set
            {
                SetPropertyChanged(ref _sourceIconUrl, value);
            }
        }

        private string _sourceIcon;

        /// <summary>
        /// Origin Hub Icon
        /// </summary>
        public string SourceIcon
        {
            get
            {
                return _sourceIcon;
            }
            set
            {
                SetPropertyChanged(ref _sourceIcon, value);
                SourceIconUrl = String.IsNullOrEmpty(_sourceIcon) ? "profile.png" : _sourceIcon.GetContentFileUrl();
            }
        }




        private string _sourceChannelName;

        /// <summary>
        /// Origin Hub Channel Name
        /// </summary>
        public string SourceChannelName
        {
            get
            {
                return _sourceChannelName;
            }
            set
            {
                SetPropertyChanged(ref _sourceChannelName, value);
            }
        }




        private string _sourceChannelCode;

        /// <summary>
        /// Origin Hub Channel Code
        /// </summary>
        public string SourceChannelCode
        {
            get
            {
                return _sourceChannelCode;
            }
            set
            {

                SetPropertyChanged(ref _sourceChannelCode, value);
            }
        }




        private string _sourceHubId;

        /// <summary>
        /// Origin Hub Hub Id
        /// </summary>
        public string SourceHubId
        {
            get
            {
                return _sourceHubId;
            }
            set
            {

                SetPropertyChanged(ref _sourceHubId, value);
            }
        }




        private DateTime _sourceTimeStamp;

        /// <summary>
        /// Origin Hub Time Stamp
        /// </summary>
        public DateTime SourceTimeStamp
        {
            get
            {
                return _sourceTimeStamp;
            }
            set
            {
                SetPropertyChanged(ref _sourceTimeStamp, value);
            }

        }




        private string _favoriteIconSource;

        public string FavoriteIconSource
        {
            get
            {
                // On tablets the getter returns null so no icon image is shown. The stored name is
                // kept and is returned on other idioms.
                if (Device.Idiom == TargetIdiom.Tablet)
                    return null;
                return _favoriteIconSource;
            }
            set
            {
                SetPropertyChanged(ref _favoriteIconSource, value);
            }
        }

        private Color _favoriteColor;

        public Color FavoriteColor
        {
            get
            {
                return _favoriteColor;
            }
            set
            {
                SetPropertyChanged(ref _favoriteColor, value);
            }
        }

        private string _shareIconSource;

        public string ShareIconSource
        {
            get
            {
                // Same tablet rule as FavoriteIconSource.
                if (Device.Idiom == TargetIdiom.Tablet)
                    return null;
                return _shareIconSource;
            }
            set
            {
                SetPropertyChanged(ref _shareIconSource, value);
            }
        }
        private Color _shareColor;

        public Color ShareColor
        {
            get
            {
                return _shareColor;
            }
            set
            {
                SetPropertyChanged(ref _shareColor, value);
            }
        }

        private Color _commentsColor;

        public Color CommentsColor
        {
            get
            {
                return _commentsColor;
            }
            set
            {
                SetPropertyChanged(ref _commentsColor, value);
            }
        }

        #endregion

        public HubViewModel()
        {
            Title = BelralioResources.Hub;
        }

        /// <summary>
        /// Only sets HubId; LoadHubDetails fills the rest from the repository.
        /// </summary>
        public HubViewModel(string hubId) : this()
        {
            HubId = hubId;
        }

        public async Task LoadHubDetails()
        {
            // Without an id there is nothing to request, so the properties stay as they are.
            if (String.IsNullOrEmpty(HubId))
                return;
            // The request pairs the current channel code with this hub's id; SetHub then
            // overwrites every property with the result.
            var hub = await HubsRepository.GetHubDetails(Settings.CurrentChannelCode, HubId);
            SetHub(hub);
        }

        /// <summary>
        /// Copies each field of the model through the property setters, so derived values such as
        /// IconUrl and the favorite and share colours are recomputed and change notifications fire.
        /// </summary>
        public void SetHub(IHub hub)
        {
            HubId = hub.Id;
            Icon = hub.Icon;
            AvatarColor = hub.AvatarColor;
            ChannelCode = hub.ChannelCode;
            ChannelName = hub.ChannelName;
            TimeStamp = hub.TimeStamp;
            Description = hub.Description;
            IsFavorite = hub.IsFavorite;
            // SourceHub must be set before IsRehubed, because the IsRehubed setter reads
            // SourceHub's channel code to decide whether the hub can be rehubed.
            SourceHub = hub.SourceHub;
            IsRehubed = hub.IsRehubed;
            HubType = hub.HubType;
            FavoriteTimeStamp = hub.FavoriteTimeStamp;
            HasComments = hub.HasComments;
        }

        public override bool Equals(object @object)
        {
            var other = @object as HubViewModel;
            // Only HubId counts, so two view models built for the same hub are equal, and a
            // removal by equality finds either one. Two instances with null HubId are also equal.
            return other != null && other.HubId == HubId;
        }

        public override int GetHashCode()
        {
            // Matches Equals by hashing HubId alone, so equal view models produce the same hash.
            return HubId.GetHashCode();
        }

        public string ChatId
        {
            get
            {
                // The hub's id doubles as the chat id for its messages.
                return HubId;
            }
        }

        public string PlaceHolder
        {
            get
            {
                return BelralioResources.YourComment;
            }
        }

        private string _lastMessage;

        /// <summary>
        /// Last Message
        /// </summary>
        public string LastMessage
        {
            get
            {
                return _lastMessage;
            }
            set
            {
                SetPropertyChanged(ref _lastMessage, value);
            }
        }

        /// <summary>
        /// SendCommand pulls the draft text through this delegate. When it is not set, the text is
        /// null and SendMessage returns without sending.
        /// </summary>
        public Func<string> OutGoingMessage;

        public Action<string> SetMessageText;



        private Command _sendCommand;

        /// <summary>
        /// Send Message Command
        /// </summary>
        public Command SendCommand
        {
            get
            {
                // Created once on first read. It can execute only while not busy, and a bound
                // control rechecks that when the command raises CanExecuteChanged.
                return _sendCommand ?? (_sendCommand = new Command(
                    () =>
                    {
                        var text = OutGoingMessage?.Invoke();
                        SendMessage(text);
                    },
                    () =>
                    {
                        return !IsBusy;
                    }));
            }
            set
            {
                SetPropertyChanged(ref _sendCommand, value);
            }
        }

        private DateTime _lastMessageTimeStamp;

        /// <summary>
        /// LastMessageTimeStamp
        /// </summary>
        public DateTime LastMessageTimeStamp
        {
            get
            {
                return _lastMessageTimeStamp;
            }
            set
            {
                SetPropertyChanged(ref _lastMessageTimeStamp, value);
            }

        }

        public DateTime Time
        {
            // ITimeEntity's time is the hub's own time stamp, not the last message time.
            get { return TimeStamp; }
        }

        public bool IsAwaitingMessageResult { get; set; }

        /// <summary>
        /// As async void, callers cannot await or observe the send. Blank text or a hub without an
        /// id ends it at once. The using scope spans the whole send, including the awaited
        /// repository call, and closes on every return.
        /// </summary>
        public async void SendMessage(string text)
        {
            if (String.IsNullOrWhiteSpace(text) || String.IsNullOrWhiteSpace(ChatId))
                return;
            using (new AwaitingMessageResult(this))
            {
                LastMessage = text;
                LastMessageTimeStamp = DateTime.Now;
                var channel = Settings.CurrentChannel;
                // The message is built locally from the current channel and shown before the
                // server answers.
                var message = new MessageViewModel
                {
                    ChannelCode = channel.Code,
                    ChannelName = channel.Name,
                    Description = text,
                    TimeStamp = LastMessageTimeStamp,
                    Icon = channel.Icon,
                };
                // Index 0 puts the newest message first. "MessageSent" is broadcast before the
                // network call, so listeners react to the local copy.
                Elements.Insert(0, message);
                MessagingCenter.Send(ApplicationBase.Current, "MessageSent");
                var result = await MessagesRepository.Send(Settings.CurrentChannelCode, ChatId, text);
                // With no result, the local message keeps its device time and no Id. On success,
                // the server's time stamp and Id replace them.
                if (result == null)
                    return;
                message.TimeStamp = result.Message.TimeStamp;
                message.Id = result.Message.Id;
            }
        }


        protected override async Task<IEnumerable<MessageViewModel>> LoadPrevious(DateTime dateTime)
        {
            // No chat id means no request and an empty page.
            if (String.IsNullOrWhiteSpace(ChatId))
                return new List<MessageViewModel>();
            var requestResult = await MessagesRepository.GetPrevious(Settings.CurrentChannelCode, ChatId, dateTime);
            // Same paging rule as the hub feeds: a zero page size or a full page leaves
            // HasMoreData true, and 7 messages against a page size of 20 sets it false. Only older
            // pages change it.
            if (requestResult.Messages != null) HasMoreData = requestResult.PageSize == 0 || requestResult.PageSize == requestResult.Messages.Count;
            return GetMessageViewModels(requestResult.Messages);
        }


        protected override async Task<IEnumerable<MessageViewModel>> LoadNext(DateTime dateTime)
        {
            if (String.IsNullOrWhiteSpace(ChatId))
                return new List<MessageViewModel>();
            var requestResult = await MessagesRepository.GetNext(Settings.CurrentChannelCode, ChatId, dateTime);
            return GetMessageViewModels(requestResult.Messages);
        }

        protected IEnumerable<MessageViewModel> GetMessageViewModels(IEnumerable<Message> messages)
        {
            // Null becomes an empty list; ToList builds the view models once rather than on every
            // enumeration.
            return messages == null ? new List<MessageViewModel>() : messages.Select(message => new MessageViewModel(message)).ToList();
        }

        public bool CanPost
        {
            get
            {
                // Posting depends on the current channel, not on this hub, and is false when there
                // is no current channel.
                return (Settings.CurrentChannel != null && Settings.CurrentChannel.CanPost);
            }
        }

        private Command _openChannelCommand;

        public Command OpenChannelCommand
        {
            get
            {
                return _openChannelCommand ?? (_openChannelCommand = new Command(() =>
                    {
                        // Sends this hub's own channel code; the receiver of "OpenChannelAction"
                        // decides what opens.
                        MessagingCenter.Send(ApplicationBase.Current, "OpenChannelAction", ChannelCode);
                    }));
            }
        }


        private Command _openSourceChannelCommand;

        public Command OpenSourceChannelCommand
        {
            get
            {
                return _openSourceChannelCommand ?? (_openSourceChannelCommand =
                    new Command(() =>
                    {
                        // The check reads SourceChannelCode while the send reads
                        // SourceHub.ChannelCode; the SourceHub setter fills both from the same
                        // hub. Nothing is sent for a hub without a source.
                        if (String.IsNullOrEmpty(SourceChannelCode))
                            return;
                        // The send runs on the main thread between two CanExecuteChanged raises.
                        // With no can-execute delegate, the command stays executable.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            _openSourceChannelCommand.ChangeCanExecute();
                            MessagingCenter.Send(ApplicationBase.Current, "OpenChannelAction", SourceHub.ChannelCode);
                            _openSourceChannelCommand.ChangeCanExecute();
                        });
                    }));
            }
        }

        private Command _openHubCommand;

        public Command OpenHubCommand
        {
            get
            {
                return _openHubCommand ?? (_openHubCommand = new Command(() =>
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // Same main-thread send as for channels, here carrying this hub's id
                            // with "OpenHubAction".
                            _openHubCommand.ChangeCanExecute();
                            MessagingCenter.Send(ApplicationBase.Current, "OpenHubAction", HubId);
                            _openHubCommand.ChangeCanExecute();
                        });
                    }));
            }
        }


        private Command _openSourceHubCommand;

        public Command OpenSourceHubCommand
        {
            get
            {
                return _openSourceHubCommand ?? (_openSourceHubCommand = new Command(() =>
                    {
                        // SourceHubId and SourceHub.Id come from the same SourceHub assignment, so
                        // a hub with no source sends nothing.
                        if (String.IsNullOrEmpty(SourceHubId))
                            return;
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            _openSourceHubCommand.ChangeCanExecute();
                            MessagingCenter.Send(ApplicationBase.Current, "OpenHubAction", SourceHub.Id);
                            _openSourceHubCommand.ChangeCanExecute();
                        });
                    }));
            }
        }

        private Command _changeFavoriteStatus;

        public Command ChangeFavoriteStatus
        {
            get
            {
                // The flag flips before the request, so the icon and colour change at once. The
                // profile's FavoritesCount moves by one in the same direction. Going from false to
                // true raises it from 4 to 5 and calls AddToFavorites; the reverse lowers it and
                // calls RemoveFromFavorites. The favorite time is set to now only after an add
                // completes, and that time is the key the favorites feed pages by.
                return _changeFavoriteStatus ?? (_changeFavoriteStatus = new Command(async () =>
                    {
                        IsFavorite = !IsFavorite;
                        var profile = DependencyService.Get<IProfileViewModelFactory>().GetViewModel(Settings.CurrentChannelCode);
                        profile.FavoritesCount += IsFavorite ? 1 : -1;
                        if (IsFavorite)
                            await HubsRepository.AddToFavorites(Settings.CurrentChannelCode, HubId);
                        else
                            await HubsRepository.RemoveFromFavorites(Settings.CurrentChannelCode, HubId);
                        if (IsFavorite)
                            FavoriteTimeStamp = DateTime.Now;
                    }));
            }
        }

        private Command _changeSharedStatus;

        public Command ChangeSharedStatus
        {
            get
            {
                // Returns null while the hub cannot be rehubed, so a bound control gets no
                // command. Once created, the command is cached and returned on later reads while
                // rehubing is allowed.
                if (!CanBeRehubed)
                    return null;
                return _changeSharedStatus ?? (_changeSharedStatus = new Command(() =>
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // The message carries this view model: "UnshareAction" when it is
                            // already rehubed, and "ChooseShareAction" otherwise.
                            MessagingCenter.Send(ApplicationBase.Current, IsRehubed ? "UnshareAction" : "ChooseShareAction", this);
                        });
                    }));
            }
        }

        /// <summary>
        /// The description starts visible.
        /// </summary>
        private bool _isDecriptionVisible = true;

        private string calculateSubscriptionButtonImage()
        {
            // Asks the channel view model for this hub's channel: not subscribed gives
            // "schannel.png", and anything else gives "unschannel.png".
            var channel = DependencyService.Get<IChannelViewModelFactory>()?.GetViewModel(ChannelCode);
            if (channel.IsSubscripted == false)
                return "schannel.png";
            return "unschannel.png";
        }

    }
}
