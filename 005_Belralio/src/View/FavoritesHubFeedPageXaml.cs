/*
 * Page bound to FavoriteHubFeedViewModel, keeping BelralioContentPageBase page tracking unchanged.
 */
using Xamarin.Forms;
using Belralio.ViewModel;
using Xamarin.Forms.Xaml;

namespace Belralio.View
{
    public class FavoritesHubFeedPageXaml : BelralioContentPageBase<FavoriteHubFeedViewModel>
    {
        public FavoritesHubFeedPageXaml()
        {
        }
    }
}
