/*
 * Shows the current channel's hub lists, paged by position rather than by time. The first key is 0
 * and the last key is the number of lists already loaded. The key handed to a loader goes to the
 * repository unchanged. Both load directions run the same request, and each refresh that can start
 * begins from an empty list.
 */
using Belralio.Factory;
using Belralio.Model;
using Belralio.Repository;
using Belralio.Resources;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Common.CoreStandard.ViewModel;

namespace Belralio.ViewModel
{
    public class HubListsViewModel : FeedViewModelBase<int, HubListViewModel>
    {
        protected override bool ClearBeforeRefresh
        {
            get
            {
                return true;
            }
        }

        public HubListsViewModel()
        {
            Title = BelralioResources.Lists;
        }
        protected override Task<IEnumerable<HubListViewModel>> LoadNext(int value)
        {
            // Both directions use the same request with the given key.
            return LoadPrevious(value);
        }

        protected override async Task<IEnumerable<HubListViewModel>> LoadPrevious(int value)
        {
            var requestResult = await ListRepository.GetLists(Settings.CurrentChannelCode, value, null);
            return GetHublistViewModels(requestResult.Lists);
        }

        public override Task RefreshElements()
        {
            // Clears only when a refresh can actually start, so a busy or blocked refresh keeps
            // the shown lists.
            if (!IsBusy && CanRefresh)
            {
                Elements.Clear();
            }
            return base.RefreshElements();
        }

        protected override int GetFirstKeyValue()
        {
            return 0;
        }

        protected override int GetLastKeyValue()
        {
            // With 25 lists loaded, the next request starts from 25.
            return Elements.Count;
        }


        protected override int GetKeyValue(HubListViewModel element)
        {
            return element.Id;
        }

        protected IEnumerable<HubListViewModel> GetHublistViewModels(IEnumerable<HubList> lists)
        {
            var hubListsViewModels = new List<HubListViewModel>();
            if (lists == null)
                return hubListsViewModels;
            var factory = DependencyService.Get<IHubListViewModelFactory>();
            foreach (var list in lists)
            {
                // The factory receives only the id; SetModel then fills the view model from the
                // list data.
                var item = factory.GetViewModel(list.Id);
                    item.SetModel(list);
                hubListsViewModels.Add(item);
            }
            return hubListsViewModels;
        }
    }
}
