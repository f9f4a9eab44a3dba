/*
 * Fixes IViewModelFactory's type arguments to string and ChannelViewModel.
 */
using Common.CoreStandard.Factory;
using Belralio.ViewModel;

namespace Belralio.Factory
{
    public interface IChannelViewModelFactory : IViewModelFactory<string, ChannelViewModel>
    {
    }
}
