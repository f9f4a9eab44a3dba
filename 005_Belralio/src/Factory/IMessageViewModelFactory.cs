/*
 * Fixes IViewModelFactory's type arguments to string and MessageViewModel.
 */
using Common.CoreStandard.Factory;
using Belralio.ViewModel;

namespace Belralio.Factory
{
    public interface IMessageViewModelFactory : IViewModelFactory<string, MessageViewModel>
    {
    }
}
