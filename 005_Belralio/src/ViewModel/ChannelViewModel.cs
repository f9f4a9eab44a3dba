/*
 * A view model for one channel's profile and hub feed. SetModel copies a Channel into bindable
 * properties, either when called directly or after LoadDetails fetches the channel's details. It
 * also derives the icon URL and the contact flags. The setters for IsSubscripted and
 * IsNotificationSubscribed recompute the button text, colors and image. Most commands either
 * publish a MessagingCenter message carrying Code or pass the stored contact values to the phone
 * dialer, SMS, e-mail or Skype. Subscription requests go to ChannelsRepository with
 * Settings.CurrentChannelCode first, and local state changes only when the request handler reports
 * no error.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Common.CoreStandard;
using Common.CoreStandard.Helpers;
using Common.CoreStandard.Interfaces;
using Common.CoreStandard.Model;
using Common.CoreStandard.Tools;
using Common.CoreStandard.Tools.RequestHandling;
using Belralio.Model;
using Belralio.Repository;
using Belralio.Resources;
using Plugin.Messaging;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Belralio.ViewModel
{
    /// <summary>
    /// Adds channel profile, contact and subscription state on top of the hub feed paging that
    /// HubFeedViewModel drives through LoadPrevious and LoadNext.
    /// </summary>
    public class ChannelViewModel : HubFeedViewModel
    {
        #region Commands

        /// <summary>
        /// Each command is built once on first read and cached in its field, so every binding
        /// shares the same Command instance.
        /// </summary>
        private Command _openChannelCommand;

        /// <summary>
        /// For a bot channel with no hubs, this first tries to create a chat with the bot from the
        /// current channel. If that works it opens the chat; if the result is null or unsuccessful
        /// it falls back to opening the channel. Every other channel opens directly through
        /// OpenChannelAction.
        /// </summary>
        public Command OpenChannelCommand => _openChannelCommand ?? (_openChannelCommand = new Command(async () =>
        {
            if (IsBot && HubsQt == 0)
            {
                // The member list holds Code with every "@" removed, so "@helper" is sent as
                // "helper".
                var result = await ChatRepository.CreateChat(Settings.CurrentChannelCode, string.Empty, new System.Collections.Generic.List<string> { Code.Replace("@", string.Empty) }, true);
                if (result == null || !result.Success)
                    MessagingCenter.Send(ApplicationBase.Current, "OpenChannelAction", Code);
                else
                    MessagingCenter.Send(new ChatViewModel(result.Chat), "OpenChatAction");
            }
            else
                MessagingCenter.Send(ApplicationBase.Current, "OpenChannelAction", Code);
        }));

        #endregion

        #region Properties

        /// <summary>
        /// Computed on every read and not raised when Code changes, so a binding only sees a new
        /// value when it reads the property again.
        /// </summary>
        public bool IsNotCurrentChannel => !Common.CoreStandard.Tools.Text.CompareEx(Code, Settings.CurrentChannelCode);

        private string _code;

        public string Code
        {
            get => _code;
            set => SetPropertyChanged(ref _code, value);
        }

        private string _description;

        public string Description
        {
            get => _description;
            set => SetPropertyChanged(ref _description, value);
        }

        private string _name;

        public string Name
        {
            get => _name;
            set => SetPropertyChanged(ref _name, value);
        }

        private bool _isSubscripted;

        public bool IsSubscripted
        {
            get => _isSubscripted;
            // calcSubscribeProperties runs on every set, so all subscribe button properties follow
            // the new value. Setting false also clears IsNotificationSubscribed.
            set
            {
                SetPropertyChanged(ref _isSubscripted, value);
                calcSubscribeProperties();
            }
        }

        private string _avatarColor;

        public string AvatarColor
        {
            get => _avatarColor;
            set => SetPropertyChanged(ref _avatarColor, value);
        }

        private bool _isBot;

        public bool IsBot
        {
            get => _isBot;
            set => SetPropertyChanged(ref _isBot, value);
        }

        private bool _messaging;

        public bool Messaging
        {
            get => _messaging;
            set => SetPropertyChanged(ref _messaging, value);
        }

        private bool _isNotificationSubscribed;

        public bool IsNotificationSubscribed
        {
            get => _isNotificationSubscribed;
            // Every set re-derives SubscribeNotificationsButtonText from the new value.
            set
            {
                SetPropertyChanged(ref _isNotificationSubscribed, value);
                calcSubscribeNotificationsProperties();
            }
        }

        private string _iconUrl;

        public string IconUrl
        {
            get => _iconUrl;
            set => SetPropertyChanged(ref _iconUrl, value);
        }

        private string _icon;

        public string Icon
        {
            get => _icon;
            set
            {
                SetPropertyChanged(ref _icon, value);
                // An empty or null icon falls back to the local "profile.png". Any other value is
                // turned into a content URL, so IconUrl always follows Icon.
                IconUrl = string.IsNullOrEmpty(_icon) ? "profile.png" : _icon.GetContentFileUrl();
            }
        }

        private int _followersQt;

        public int FollowersQt
        {
            get => _followersQt;
            set => SetPropertyChanged(ref _followersQt, value);
        }

        private int _followingQt;

        public int FollowingQt
        {
            get => _followingQt;
            set => SetPropertyChanged(ref _followingQt, value);
        }

        private int _hubsQt;

        public int HubsQt
        {
            get => _hubsQt;
            set => SetPropertyChanged(ref _hubsQt, value);
        }

        #endregion

        private Command _openFollowingCommand;

        public Command OpenFollowingCommand => _openFollowingCommand
                                               ?? (_openFollowingCommand =
                                                   new Command(() =>
                                                   {
                                                       // The message is posted to the main thread, so
                                                       // subscribers that navigate run on the UI thread.
                                                       Device.BeginInvokeOnMainThread(() =>
                                                       {
                                                           MessagingCenter.Send(ApplicationBase.Current,
                                                               "OpenFollowingAction", Code);
                                                       });
                                                   }));

        private Command _phoneCallCommand;

        public Command PhoneCallCommand => _phoneCallCommand
                                           ?? (_phoneCallCommand =
                                               new Command(() =>
                                               {
                                                   // Does nothing when the device cannot place calls.
                                                   // _mobileNumber is only filled by SetModel, so it is
                                                   // null before that.
                                                   if (CrossMessaging.Current.PhoneDialer.CanMakePhoneCall)
                                                       CrossMessaging.Current.PhoneDialer.MakePhoneCall(_mobileNumber);
                                               }));

        /// <summary>
        /// These flags raise change notification, so the view sees them as soon as SetModel
        /// sets them.
        /// </summary>
        private bool _hasPhone;

        public bool HasPhone
        {
            get => _hasPhone;
            set => SetPropertyChanged(ref _hasPhone, value);
        }

        private bool _hasSkype;

        public bool HasSkype
        {
            get => _hasSkype;
            set => SetPropertyChanged(ref _hasSkype, value);
        }

        private bool _hasEmail;

        public bool HasEmail
        {
            get => _hasEmail;
            set => SetPropertyChanged(ref _hasEmail, value);
        }

        private bool _hasTelephoneIcons;

        /// <summary>
        /// Only SetModel assigns this, combining platform, bot flag and the three contact flags.
        /// </summary>
        public bool HasTelephoneIcons
        {
            get => _hasTelephoneIcons;
            set => SetPropertyChanged(ref _hasTelephoneIcons, value);
        }

        private Command _phoneMessageCommand;

        public Command PhoneMessageCommand => _phoneMessageCommand
                                              ?? (_phoneMessageCommand =
                                                  new Command(() =>
                                                  {
                                                      // Skipped silently when the device cannot send SMS.
                                                      // The text is addressed to the same _mobileNumber
                                                      // used for calls.
                                                      if (CrossMessaging.Current.SmsMessenger.CanSendSms)
                                                          CrossMessaging.Current.SmsMessenger.SendSms(_mobileNumber);
                                                  }));

        private Command _emailMessageCommand;

        public Command EmailMessageCommand => _emailMessageCommand
                                              ?? (_emailMessageCommand =
                                                  new Command(() =>
                                                  {
                                                      if (CrossMessaging.Current.EmailMessenger.CanSendEmail)
                                                          CrossMessaging.Current.EmailMessenger.SendEmail(_email);
                                                  }));

        private Command _skypeCallCommand;

        public Command SkypeCallCommand => _skypeCallCommand
                                           ?? (_skypeCallCommand =
                                               new Command(() => { SkypeService.CallSkype(_skype); }));

        /// <summary>
        /// These three contact values stay private and are set only in SetModel. The public Has*
        /// flags reflect whether each one is non-empty.
        /// </summary>
        private string _mobileNumber;

        private string _email;

        private string _skype;

        private Command _openFollowersCommand;

        public Command OpenFollowersCommand => _openFollowersCommand
                                               ?? (_openFollowersCommand =
                                                   new Command(() =>
                                                   {
                                                       // Same main-thread posting as OpenFollowingCommand,
                                                       // with OpenFollowersAction instead.
                                                       Device.BeginInvokeOnMainThread(() =>
                                                       {
                                                           MessagingCenter.Send(ApplicationBase.Current,
                                                               "OpenFollowersAction", Code);
                                                       });
                                                   }));

        #region Subscribe Notifications

        private string _subscribeNotificationsButtonText;

        public string SubscribeNotificationsButtonText
        {
            get => _subscribeNotificationsButtonText;
            set => SetPropertyChanged(ref _subscribeNotificationsButtonText, value);
        }

        #endregion

        #region Subscribe

        private string _subscribeButtonImage;

        public string SubscribeButtonImage
        {
            get => _subscribeButtonImage;
            set => SetPropertyChanged(ref _subscribeButtonImage, value);
        }

        private string _subscribeButtonText;

        public string SubscribeButtonText
        {
            get => _subscribeButtonText;
            set => SetPropertyChanged(ref _subscribeButtonText, value);
        }

        private Color _subscribeButtonColor;

        public Color SubscribeButtonColor
        {
            get => _subscribeButtonColor;
            set => SetPropertyChanged(ref _subscribeButtonColor, value);
        }

        private Color _subscribeShortButtonColor;

        public Color SubscribeShortButtonColor
        {
            get => _subscribeShortButtonColor;
            set => SetPropertyChanged(ref _subscribeShortButtonColor, value);
        }

        private Color _subscribeShortButtonBorderColor;

        public Color SubscribeShortButtonBorderColor
        {
            get => _subscribeShortButtonBorderColor;
            set => SetPropertyChanged(ref _subscribeShortButtonBorderColor, value);
        }

        private Color _subscribeButtonTextColor;

        public Color SubscribeButtonTextColor
        {
            get => _subscribeButtonTextColor;
            set => SetPropertyChanged(ref _subscribeButtonTextColor, value);
        }

        /// <summary>
        /// Sets every subscribe button property from IsSubscripted alone. A subscribed channel
        /// shows the unsubscribe text on grey with "unschannel.png" and a filled short button. An
        /// unsubscribed one shows the subscribe text in white on blue with "schannel.png" and a
        /// transparent short button. On iOS the short button border is transparent in both states.
        /// </summary>
        private void calcSubscribeProperties()
        {
            if (IsSubscripted)
            {
                SubscribeButtonText = BelralioResources.UnSubscribe;
                SubscribeButtonColor = Color.FromHex("#E4E7EB");
                SubscribeButtonTextColor = Color.FromHex("#65676A");
                SubscribeButtonImage = "unschannel.png";
                SubscribeShortButtonColor = Color.FromHex("#4774a8");
                SubscribeShortButtonBorderColor = Device.RuntimePlatform == "iOS" ? Color.Transparent : Color.FromHex("#4774a8");
            }
            else
            {
                SubscribeButtonText = BelralioResources.Subscribe;
                SubscribeButtonColor = Color.FromHex("#5b86b6");
                SubscribeButtonTextColor = Color.FromHex("#FFFFFF");
                // Losing the subscription forces the notification flag off. This cascades through
                // its setter to the notification button text.
                IsNotificationSubscribed = false;
                SubscribeButtonImage = "schannel.png";
                SubscribeShortButtonColor = Color.Transparent;
                SubscribeShortButtonBorderColor = Device.RuntimePlatform == "iOS" ? Color.Transparent : Color.FromHex("#4774a8");
            }
        }

        private void calcSubscribeNotificationsProperties()
        {
            SubscribeNotificationsButtonText = IsNotificationSubscribed
                ? BelralioResources.NotifyOnNewHubs
                : BelralioResources.NotNotifyOnNewHubs;
        }

        private Command _changeSubscriptionState;

        /// <summary>
        /// Only unsubscribing asks for confirmation, and a cancel leaves everything unchanged.
        /// Subscribing goes straight to the request. The returned success flag is not used here.
        /// </summary>
        public Command ChangeSubscriptionState => _changeSubscriptionState ??
                                                  (_changeSubscriptionState = new Command(
                                                      async () =>
                                                      {
                                                          bool confirm = true;
                                                          if (IsSubscripted)
                                                              confirm = await UserDialogs.Instance.ConfirmAsync(
                                                                  BelralioResources.UnsubscribeConfirmMessage,
                                                                  BelralioResources.UnsubscribeTitle,
                                                                  BelralioResources.Yes,
                                                                  BelralioResources.Cancel);
                                                          if (confirm)
                                                              await changeSubscriptionState();
                                                      }));

        /// <summary>
        /// Chooses UnSubscribe or Subscribe from the current IsSubscripted value, shows a loading
        /// dialog during the call, then passes the result to RequestHandler. On error it returns
        /// without touching any state. On success it flips IsSubscripted, adjusts the follower
        /// count and broadcasts SubscriptionsChanged.
        /// </summary>
        private async Task<bool> changeSubscriptionState()
        {
            var mainChannelCode = Settings.CurrentChannelCode;
            IProgressDialog loading = UserDialogs.Instance.Loading(BelralioResources.Wait);
            var state = await (IsSubscripted ?
                ChannelsRepository.UnSubscribe(mainChannelCode, Code) :
                ChannelsRepository.Subscribe(mainChannelCode, Code));
            loading.Hide();
            var result = RequestHandler.HandleRequestResult(new RequestHandlingParameters
            {
                RequestResult = state
            });
            if (result.HasError)
                return state.Success;
            // The flip must come first because the next line reads the new value for its sign. For
            // example, 10 followers and a successful subscribe gives IsSubscripted true and
            // FollowersQt 11.
            IsSubscripted = !IsSubscripted;
            FollowersQt = FollowersQt + (IsSubscripted ? +1 : -1);
            // Sent with this view model as the sender, so listeners receive the channel whose
            // state changed.
            MessagingCenter.Send(this, "SubscriptionsChanged");
            return state.Success;
        }

        /// <summary>
        /// Public and without confirmation. It follows the same pattern as changeSubscriptionState:
        /// it picks the call from the current notification flag and toggles the flag only when the
        /// handler reports no error. It does not check IsSubscripted before sending either request.
        /// </summary>
        public async Task<bool> ChangeNotificationsSubscriptionState()
        {
            var mainChannelCode = Settings.CurrentChannelCode;
            IProgressDialog loading = UserDialogs.Instance.Loading(BelralioResources.Wait);
            var state = await (IsNotificationSubscribed ?
                ChannelsRepository.UnSubscribeNotifications(mainChannelCode, Code) :
                ChannelsRepository.SubscribeNotifications(mainChannelCode, Code));
            loading.Hide();
            var result = RequestHandler.HandleRequestResult(new RequestHandlingParameters
            {
                RequestResult = state
            });
            if (!result.HasError)
                IsNotificationSubscribed = !IsNotificationSubscribed;
            return state.Success;
        }

        #endregion

        public ChannelViewModel()
        {
            // Every constructor path sets Title to the channel resource text.
            Title = BelralioResources.Channel;
        }

        /// <summary>
        /// Sets HasMoreData to true before reloading, so paging can continue after a refresh. The
        /// current elements are then replaced by the page loaded up to timeStamp.
        /// </summary>
        public async Task ReReadFeed(DateTime timeStamp)
        {
            HasMoreData = true;
            ResetElements(await LoadPrevious(timeStamp));
        }

        public ChannelViewModel(string code) : this()
        {
            Title = BelralioResources.Channel;
            // Codes are stored lowercased here and in SetModel, so comparisons and requests use
            // one casing. A null code stays null.
            Code = code?.ToLower();
        }

        /// <summary>
        /// Order matters here. The contact fields are copied before the Has* flags that test them.
        /// IsSubscripted is set before IsNotificationSubscribed, so the channel's own notification
        /// value wins over the reset done for an unsubscribed channel. IsBot and the Has* flags
        /// must be set before HasTelephoneIcons reads them.
        /// </summary>
        public virtual void SetModel(Channel channel)
        {
            Code = channel.Code?.ToLower();
            Icon = channel.Icon;
            Name = channel.Name;
            Description = channel.Description;
            HubsQt = channel.HubCount;
            FollowersQt = channel.Followers;
            _skype = channel.Skype;
            _mobileNumber = channel.Mobile;
            _email = channel.Email;
            HasPhone = !string.IsNullOrEmpty(_mobileNumber);
            HasEmail = !string.IsNullOrEmpty(_email);
            HasSkype = !string.IsNullOrEmpty(_skype);
            AvatarColor = channel.AvatarColor;
            FollowingQt = channel.Following;
            IsSubscripted = channel.IsSubscripted;
            IsNotificationSubscribed = channel.IsNotificationSubscribed;
            IsBot = channel.IsBot;
            Messaging = channel.Messaging;
            // For example, a non-bot channel with only a phone number shows the icons on Android
            // or iOS but not on UWP. A bot with every contact field never shows them.
            HasTelephoneIcons = Device.RuntimePlatform != Device.UWP && !IsBot && (HasEmail || HasPhone || HasSkype);
        }

        /// <summary>
        /// Without a code there is nothing to fetch. Otherwise the details are requested for the
        /// current channel's code and applied through SetModel, which overwrites all profile and
        /// subscription state.
        /// </summary>
        public async Task LoadDetails()
        {
            if (string.IsNullOrEmpty(Code))
                return;
            var result = await ChannelsRepository.GetChannelDetails(Settings.CurrentChannel.Code, Code);
            SetModel(result);
        }

        /// <summary>
        /// HasMoreData is set only when Hubs is not null. It is true when the server reports a
        /// PageSize of 0 or returns a full page. For example, PageSize 20 with 20 hubs keeps
        /// paging, while 12 hubs ends it. A null Hubs leaves the previous value in place.
        /// </summary>
        protected override async Task<System.Collections.Generic.IEnumerable<HubViewModel>> LoadPrevious(DateTime dateTime)
        {
            var requestResult = await HubsRepository.ChannelGetPrevious(Settings.CurrentChannel.Code, Code, dateTime);
            if (requestResult.Hubs != null)
                HasMoreData = requestResult.PageSize == 0 || requestResult.PageSize == requestResult.Hubs.Count;
            return GetHubViewModels(requestResult.Hubs);
        }

        /// <summary>
        /// Loads newer hubs after dateTime and never changes HasMoreData.
        /// </summary>
        protected override async Task<System.Collections.Generic.IEnumerable<HubViewModel>> LoadNext(DateTime dateTime)
        {
            var requestResult = await HubsRepository.ChannelGetNext(Settings.CurrentChannel.Code, Code, dateTime);
            return GetHubViewModels(requestResult.Hubs);
        }
    }
}
