/*
 * Fixes IViewModelFactory's type arguments to string and ProfileViewModel.
 */
using Common.CoreStandard.Factory;
using Belralio.ViewModel;

namespace Belralio.Factory
{
    public interface IProfileViewModelFactory : IViewModelFactory<string, ProfileViewModel>
    {
    }
}
