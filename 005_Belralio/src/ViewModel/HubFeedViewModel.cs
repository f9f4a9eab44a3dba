/*
 * Holds a channel's hub feed. It loads older and newer hubs around a time from the hub repository
 * and turns each model into a view model through the registered factory. It also drops hubs from
 * the list when a deletion message arrives. Subclasses reuse GetHubViewModels and replace only the
 * queries and the key.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Common.CoreStandard;
using Belralio.Factory;
using Belralio.Model;
using Belralio.Repository;
using Belralio.Resources;
using Xamarin.Forms;

namespace Belralio.ViewModel
{
    public class HubFeedViewModel : TimelineViewModelBase<HubViewModel>
    {
        public HubFeedViewModel()
        {
            Title = BelralioResources.Feed;
            // On "HubDeleted" the hub is first marked not rehubed. It leaves the list only when
            // its channel matches the current one, compared case-insensitively by upper-casing
            // both, and the removal runs on the main thread. Removal goes by HubViewModel.Equals,
            // so any instance with the same HubId matches.
            MessagingCenter.Subscribe<ApplicationBase, HubViewModel>(this, "HubDeleted", (sender, hub) =>
            {
                hub.IsRehubed = false;
                if (hub.ChannelCode.ToUpper() == Settings.CurrentChannelCode.ToUpper())
                    Device.BeginInvokeOnMainThread(() => Elements.Remove(hub));
            });
        }


        protected override async Task<IEnumerable<HubViewModel>> LoadPrevious(System.DateTime dateTime)
        {
            var requestResult = await HubsRepository.GetPreviousHubs(Settings.CurrentChannelCode, dateTime);
            if (requestResult.Hubs != null)
                HasMoreData = requestResult.PageSize == 0 || requestResult.PageSize == requestResult.Hubs.Count;
            return GetHubViewModels(requestResult.Hubs);
        }


        protected override async Task<IEnumerable<HubViewModel>> LoadNext(System.DateTime dateTime)
        {
            var requestResult = await HubsRepository.GetNextHubs(Settings.CurrentChannelCode, dateTime);
            return GetHubViewModels(requestResult.Hubs);
        }


        protected IEnumerable<HubViewModel> GetHubViewModels(IEnumerable<Hub> hubs)
        {
            // A null list from the repository yields an empty list, so callers never receive null.
            if (hubs == null)
                return new List<HubViewModel>();
            var hubViewModels = new List<HubViewModel>();
            var factory = DependencyService.Get<IHubViewModelFactory>();
            hubViewModels.AddRange(hubs.Select(factory.GetViewModel));
            return hubViewModels;
        }


        /// <summary>
        /// The subscription keys on this instance, and this runs only when the finalizer
        /// runs, so the handler stays live until then.
        /// </summary>
        ~HubFeedViewModel()
        {
            MessagingCenter.Unsubscribe<ApplicationBase, HubViewModel>(this, "HubDeleted");
        }
    }
}
