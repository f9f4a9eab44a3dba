/*
 * Tabbed page base bound to ProcessesViewModel, with a constructor passing the view model on and a
 * protected parameterless one.
 */
using Common.CoreStandard.ViewModel;
using WmsStandard.ViewModel;

namespace WmsStandard.View
{
    public class BaseProcessPageXaml : BaseTabbedPage<ProcessesViewModel>
    {
        public BaseProcessPageXaml(ProcessesViewModel viewModel) : base(viewModel)
        {
        }

        protected BaseProcessPageXaml()
        {
        }
    }
}
