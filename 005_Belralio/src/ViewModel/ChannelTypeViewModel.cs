/*
 * View model for one channel type, filled from a ChannelType model. Setting Icon also sets
 * IconUrl, and OpenChannelsPage broadcasts "OpenTypedChannels" with this view model as its
 * argument.
 */
using Common.CoreStandard;
using Common.CoreStandard.Helpers;
using Common.CoreStandard.ViewModel;
using Belralio.Model;
using Xamarin.Forms;

namespace Belralio.ViewModel
{
    public class ChannelTypeViewModel : BaseViewModel
    {
        string _id;
        string _name;
        string _icon;
        string _iconUrl;
        int _sort;

		Command _openChannelsPage;

        public string Id
        {
            get { return _id; }
            set { SetPropertyChanged(ref _id, value); }
        }

		public string Name
        {
            get { return _name; }
            set { SetPropertyChanged(ref _name, value); }
        }

        public string Icon
        {
            get { return _icon; }
            set
            {
                SetPropertyChanged(ref _icon, value);
                // A null or empty icon gives the bundled "profile.png"; any other value is turned
                // into a URL by GetContentFileUrl.
                IconUrl = string.IsNullOrEmpty(value) ? "profile.png" : value.GetContentFileUrl();
            }
        }

        public string IconUrl
        {
            get { return _iconUrl; }
            set { SetPropertyChanged(ref _iconUrl, value); }
        }

        public int Sort
        {
            get { return _sort; }
            set { SetPropertyChanged(ref _sort, value); }
        }

        /// <summary>
        /// Created once on first access. IsNotBusy is read on each CanExecute call, but bound
        /// controls query it again only after ChangeCanExecute is raised.
        /// </summary>
        public Command OpenChannelsPage => _openChannelsPage ?? (_openChannelsPage = new Command(openChannelsPage, () => IsNotBusy));

        void openChannelsPage()
        {
            MessagingCenter.Send(ApplicationBase.Current, "OpenTypedChannels", this);
        }

        public ChannelTypeViewModel(ChannelType channelType)
        {
            Id = channelType.Id;
            Name = channelType.Name;
            // Setting Icon here also fills IconUrl.
            Icon = channelType.Icon;
            Sort = channelType.Sort;
        }
    }
}
