/*
 * Declares a factory of hub view models keyed by string, which can be enumerated and built from a
 * hub model.
 */
using System.Collections.Generic;
using Common.CoreStandard.Factory;
using Belralio.ViewModel;

namespace Belralio.Factory
{
    public interface IHubViewModelFactory : IViewModelFactory<string, HubViewModel>, IEnumerable<HubViewModel>
    {
        HubViewModel GetViewModel(Model.IHub hub);
        HashSet<string> RehubedIds { get; }
    }
}
