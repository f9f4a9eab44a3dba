/*
 * Caches user channel view models under the channel code and can build one directly from a
 * UserChannel model.
 */
using Common.CoreStandard.Factory;
using Belralio.ViewModel;

namespace Belralio.Factory
{
    class UserChannelViewModelFactory : ViewModelFactoryBase<string, UserChannelViewModel>, IUserChannelViewModelFactory
    {
        /// <summary>
        /// Passes the channel's Code as the key, together with a lambda that builds the view model
        /// from this userChannel.
        /// </summary>
        public UserChannelViewModel GetViewModel(Model.UserChannel userChannel)
        {
            return GetViewModel(userChannel.Code, () => new UserChannelViewModel(userChannel));
        }
    }
}
