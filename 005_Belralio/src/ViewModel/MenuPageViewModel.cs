/*
 * Rebuilds the menu's list of user channels from the channels held in Settings.Properties. Each
 * channel becomes a view model through a factory taken from the Xamarin.Forms DependencyService.
 */
using System.Collections.Generic;
using Common.CoreStandard.Tools;
using Common.CoreStandard.ViewModel;
using Belralio.Factory;
using Belralio.Model;
using Xamarin.Forms;

namespace Belralio.ViewModel
{
    public class MenuPageViewModel : BaseViewModel
    {
        public ObservableCollectionFast<UserChannelViewModel> UserChannels
        {
            get
            {
                return _userChannels;
            }
            set
            {
                SetPropertyChanged(ref _userChannels, value);
            }
        }

        public void ReloadUserChannels()
        {
            // When the settings or their channel list are not loaded yet, the current list is left
            // as it is instead of being cleared.
            if (Settings.Properties == null || Settings.Properties.AvailableChannels == null)
            {
                return;
            }

            var userChannels = new List<UserChannelViewModel>();

            var factory = DependencyService.Get<IUserChannelViewModelFactory>();

            foreach (var userChannel in Settings.Properties.AvailableChannels)
            {
                userChannels.Add(factory.GetViewModel(userChannel));
            }

            // The contents are replaced on the existing collection instance, so bound views keep
            // watching the same object.
            UserChannels.Reset(userChannels);
        }

        private ObservableCollectionFast<UserChannelViewModel> _userChannels = new ObservableCollectionFast<UserChannelViewModel>();
    }
}
