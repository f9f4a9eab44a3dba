/*
 * Shows the signed-in user's channel by extending ChannelViewModel with favourites and
 * notifications counters, a workplace id, and commands that hand navigation to event subscribers
 * or MessagingCenter listeners. SetUserModel fills the channel fields through SetModel, then
 * stores the workplace id. RefreshElements awaits LoadDetails before the base refresh.
 * ChangeIconAsync uploads a picked photo, sets it as the avatar, and writes the new icon code into
 * this view model, Settings.CurrentChannel and the matching entry of
 * Settings.Properties.AvailableChannels.
 */
using System;
using System.Threading.Tasks;
using Common.CoreStandard;
using Common.CoreStandard.Tools;
using Common.CoreStandard.Tools.RequestHandling;
using Belralio.Model;
using Belralio.Repository;
using Belralio.Resources;
using Plugin.Media.Abstractions;
using Xamarin.Forms;

namespace Belralio.ViewModel
{
    /// <summary>
    /// The current user's own channel: its header, counters and hubs, plus the avatar and the
    /// workplace widget.
    /// </summary>
    public class ProfileViewModel : ChannelViewModel
    {
        /// <summary>
        /// Message name that ChangeChannelIcon sends with this view model as sender; a subscriber
        /// must use the same string to receive it.
        /// </summary>
        public const string ChangeChannelIconAction = "ChangeChannelIconAction";

        private int _favoritesCount;
        private int _notificationsCount;
        private string _workplaceId;
        private Command _openFavoritesCommand;
        private Command _openNotificationsCommand;
        private Command _changeChannelIcon;
        private Command _openWorkplace;

        public event Action OpenFavorites;

        public event Action OpenNotifications;

        public int FavoritesCount
        {
            get => _favoritesCount;
            set => SetPropertyChanged(ref _favoritesCount, value);
        }

        public int NotificationsCount
        {
            get => _notificationsCount;
            set => SetPropertyChanged(ref _notificationsCount, value);
        }

        public string WorkplaceId
        {
            get => _workplaceId;
            set => SetPropertyChanged(ref _workplaceId, value);
        }

        /// <summary>
        /// Each command is built on first read and cached in its backing field, so bindings keep
        /// getting the same instance; with no subscriber, the null-conditional Invoke does nothing.
        /// </summary>
        public Command OpenFavoritesCommand => _openFavoritesCommand ?? (_openFavoritesCommand = new Command(() => OpenFavorites?.Invoke()));

        public Command OpenNotificationsCommand => _openNotificationsCommand ?? (_openNotificationsCommand = new Command(() => OpenNotifications?.Invoke()));

        /// <summary>
        /// Publishes ChangeChannelIconAction with this instance as sender and no payload.
        /// </summary>
        public Command ChangeChannelIcon => _changeChannelIcon ?? (_changeChannelIcon = new Command(() => MessagingCenter.Send(this, ChangeChannelIconAction)));

        /// <summary>
        /// Sends "OpenWidget" from ApplicationBase.Current with WorkplaceId as read when the
        /// command runs, so it is null if SetUserModel was never called.
        /// </summary>
        public Command OpenWorkplace => _openWorkplace ?? (_openWorkplace = new Command(() => MessagingCenter.Send(ApplicationBase.Current, "OpenWidget", WorkplaceId)));

        public ProfileViewModel()
        {
            Title = BelralioResources.Profile;
        }

        public ProfileViewModel(string code) : base(code)
        {
            Title = BelralioResources.Profile;
        }

        public void SetUserModel(UserChannel userChannel)
        {
            // The SetModel override below runs first and fills the counters; WorkplaceId is set
            // only here, so a plain SetModel call leaves it unchanged.
            SetModel(userChannel);
            WorkplaceId = userChannel.WorkplaceId;
        }

        public override void SetModel(Channel channel)
        {
            base.SetModel(channel);
            FavoritesCount = channel.FavoritesCount;
            NotificationsCount = channel.NotificationsCount;
        }

        /// <summary>
        /// The counters are read again with the hubs.
        /// </summary>
        public override async Task RefreshElements()
        {
            // The two loads are awaited in sequence, not run concurrently.
            await LoadDetails();
            await base.RefreshElements();
        }

        /// <summary>
        /// Uploads the photo and makes it the avatar of the current channel.
        /// </summary>
        public async Task ChangeIconAsync(MediaFile file)
        {
            // A cancelled pick gives null, and nothing is sent.
            if (file == null)
                return;
            // The upload returns a server-side file name, which SetAvatar then takes.
            var fileName = await ProfileRepository.SendFile(file.Path);
            var result = await ProfileRepository.SetAvatar(fileName);
            // Stops on a null result or a handled error, leaving every stored icon as it was.
            if (result == null || RequestHandler.HandleRequestResult(new RequestHandlingParameters { RequestResult = result }).HasError)
                return;
            Icon = result.ImageCode;
            Settings.CurrentChannel.Icon = Icon;
            var properties = Settings.Properties;
            // Null-conditionals cover a missing Properties or AvailableChannels list; the match
            // uses CompareEx on the channel code.
            var channel = properties?.AvailableChannels?.Find(userChannel => userChannel.Code.CompareEx(Code));
            if (channel != null)
            {
                channel.Icon = Icon;
                // Properties is assigned back only when an entry was changed, so its setter
                // receives the updated list.
                Settings.Properties = properties;
            }
        }
    }
}
