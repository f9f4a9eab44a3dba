/*
 * View model for the local print page; it only sets the localized title.
 */
using Common.CoreStandard.ViewModel;
using WmsStandard.Resources;

namespace WmsStandard.ViewModel
{
    public class LocalPrintViewModel : BaseViewModel
    {
        public LocalPrintViewModel()
        {
            Title = WmsResources.PrintTitle;
        }
    }
}
