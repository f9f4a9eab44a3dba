/*
 * Search page view model that only sets its localized title when constructed.
 */
using Common.CoreStandard.ViewModel;
using Belralio.Resources;

namespace Belralio.ViewModel
{
    public class SearchViewModel : BaseViewModel
    {
        public SearchViewModel()
        {
            Title = BelralioResources.Search;
        }
    }
}
