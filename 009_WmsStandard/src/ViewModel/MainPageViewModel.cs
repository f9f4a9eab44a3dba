/*
 * View model for the main page; it only sets the fixed "WMS" title.
 */
using Common.CoreStandard.ViewModel;

namespace WmsStandard.ViewModel
{
    public class MainPageViewModel : BaseViewModel
    {
        public MainPageViewModel()
        {
            Title = "WMS";
        }
    }
}
