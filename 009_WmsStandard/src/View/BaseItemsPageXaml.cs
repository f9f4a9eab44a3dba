/*
 * Tabbed page base bound to ProcessViewModel; its constructor only passes the view model to
 * BaseTabbedPage.
 */
using Common.CoreStandard.ViewModel;
using WmsStandard.ViewModel;

namespace WmsStandard.View
{
    public class BaseItemsPageXaml : BaseTabbedPage<ProcessViewModel>
    {
        public BaseItemsPageXaml(ProcessViewModel viewModel) : base(viewModel)
        {
        }
    }
}
