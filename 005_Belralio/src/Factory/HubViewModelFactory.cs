/*
 * Builds and caches one HubViewModel per hub Id, so repeated requests for the same hub share one
 * instance. The new lookup by IHub creates the view model, stores it in the inherited Cache, and
 * only then marks whether it is a rehub. Enumerating the factory yields the cached view models.
 */
using System.Collections;
using System.Collections.Generic;
using Belralio.Model;
using Common.CoreStandard;
using Common.CoreStandard.Factory;
using Common.CoreStandard.Tools;
using Belralio.ViewModel;

namespace Belralio.Factory
{
    class HubViewModelFactory : ViewModelFactoryBase<string, HubViewModel>, IHubViewModelFactory
    {
        public HashSet<string> RehubedIds { get; } = new HashSet<string>();

        /// <summary>
        /// On a cache hit the stored view model is returned as is: SetHub is not called again, so
        /// newer data from a hub with the same Id does not refresh it.
        /// </summary>
        public HubViewModel GetViewModel(IHub hub)
        {
            if (Cache.ContainsKey(hub.Id))
                return Cache[hub.Id];

            var viewModel = new HubViewModel();
            viewModel.SetHub(hub);
            Cache[hub.Id] = viewModel;
            // Runs after the view model is stored, so the scan over Cache also visits this view
            // model.
            setIsHubbed(viewModel);
            return viewModel;
        }

        /// <summary>
        /// Hides the base enumerator and yields only the cached values, not the key/value pairs.
        /// </summary>
        public new IEnumerator<HubViewModel> GetEnumerator()
        {
            foreach (var pair in Cache)
                yield return pair.Value;
        }

        /// <summary>
        /// Sets IsRehubed on the first cached entry found whose ChannelCode matches the current
        /// channel and whose SourceHubId matches the given view model's SourceHubId; both
        /// comparisons use CompareEx.
        /// </summary>
        private void setIsHubbed(HubViewModel viewModel)
        {
            foreach (var viewModelInCache in Cache.Values)
            {
                if (!Settings.CurrentChannelCode.CompareEx(viewModelInCache.ChannelCode)) continue;

                // A view model without a SourceHubId is never marked, whatever the cache holds.
                if (viewModel.SourceHubId == null || !viewModel.SourceHubId.CompareEx(viewModelInCache.SourceHubId))
                    continue;

                viewModel.IsRehubed = true;
                break;
            }
        }

        /// <summary>
        /// Delegates the non-generic enumerator to the generic one.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
