/*
 * Caches profile view models under string keys, adding nothing to the base factory.
 */
using Common.CoreStandard.Factory;
using Belralio.ViewModel;

namespace Belralio.Factory
{
    class ProfileViewModelFactory : ViewModelFactoryBase<string, ProfileViewModel>, IProfileViewModelFactory
    {
    }
}
