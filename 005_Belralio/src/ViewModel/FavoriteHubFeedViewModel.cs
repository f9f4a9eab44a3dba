/*
 * Lists the hubs the current channel has marked as favorite, paging by when each hub was favorited
 * rather than by its own time stamp. It reuses the base feed's view-model building and swaps in
 * only the favorite repository queries and the key.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Belralio.Model;
using Belralio.Repository;
using Belralio.Resources;

namespace Belralio.ViewModel
{
    public class FavoriteHubFeedViewModel : HubFeedViewModel
    {
        public FavoriteHubFeedViewModel()
        {
            Title = BelralioResources.Favorites;
        }

        protected override async Task<IEnumerable<HubViewModel>> LoadPrevious(System.DateTime value)
        {
            // The passed value is ignored. The cursor is the oldest loaded favorite time, or now
            // when nothing is loaded.
            var requestResult = await HubsRepository.GetFavoritePreviousHubs(Settings.CurrentChannelCode, Elements.Count == 0 ? System.DateTime.Now : Elements.Min(hub => hub.FavoriteTimeStamp));
            // A full page or a zero page size keeps HasMoreData true; 12 hubs against a page size
            // of 20 sets it false.
            if (requestResult.Hubs != null) HasMoreData = requestResult.PageSize == 0 || requestResult.PageSize == requestResult.Hubs.Count;
            return GetHubViewModels(requestResult.Hubs);
        }

        protected override async Task<IEnumerable<HubViewModel>> LoadNext(System.DateTime value)
        {
            var requestResult = await HubsRepository.GetFavoriteNextHubs(Settings.CurrentChannelCode, Elements.Count == 0 ? System.DateTime.Now : Elements.Max(hub => hub.FavoriteTimeStamp));
            return GetHubViewModels(requestResult.Hubs);
        }

        protected override System.DateTime GetKeyValue(HubViewModel element)
        {
            return element.FavoriteTimeStamp;
        }

    }
}
