/*
 * Caches hub list view models under integer list ids, adding nothing to the base factory.
 */
using Common.CoreStandard.Factory;
using Belralio.ViewModel;

namespace Belralio.Factory
{
    public class HubListViewModelFactory : ViewModelFactoryBase<int, HubListViewModel>, IHubListViewModelFactory
    {
    }
}
