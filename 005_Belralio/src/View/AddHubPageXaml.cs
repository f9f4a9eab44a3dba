/*
 * Declares a page typed to AddHubViewModel that only passes an optional view model through to the
 * base page constructor.
 */
using Belralio.ViewModel;

namespace Belralio.View
{
    public class AddHubPageXaml : BelralioContentPageBase<AddHubViewModel>
    {
        #region Initializations

        public AddHubPageXaml()
        {
        }

        public AddHubPageXaml(AddHubViewModel viewModel)
            : base(viewModel)
        {
        }

        #endregion
    }
}
