/*
 * Gives the hub page a non-generic base bound to HubViewModel, optionally with a supplied view
 * model.
 */
using Belralio.ViewModel;
using Xamarin.Forms;

namespace Belralio.View
{
    public class HubPageXaml : BelralioContentPageBase<HubViewModel>
    {
        public HubPageXaml()
        {
        }

        public HubPageXaml(HubViewModel viewModel) : base(viewModel)
        {
        }
    }
}
