using Common.CoreStandard;
using Belralio.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Belralio.View
{
        /// <summary>
        /// Non-generic base that fixes the view-model type to HubListViewModel, so the page takes
        /// its view model through the constructor.
        /// </summary>
        public class HubListHashTagsEditPageXaml : BelralioContentPageBase<HubListViewModel>
    {
        public HubListHashTagsEditPageXaml(HubListViewModel viewModel) : base(viewModel)
        {
        }

    }
}
