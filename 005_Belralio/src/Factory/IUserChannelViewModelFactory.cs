/*
 * Declares a factory of user channel view models keyed by string, also buildable from a user
 * channel.
 */
using Common.CoreStandard.Factory;
using Belralio.ViewModel;

namespace Belralio.Factory
{
    public interface IUserChannelViewModelFactory : IViewModelFactory<string, UserChannelViewModel>
    {
        UserChannelViewModel GetViewModel(Model.UserChannel userChannel);
    }
}
