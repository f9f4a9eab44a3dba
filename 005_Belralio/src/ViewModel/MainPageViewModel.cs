/*
 * Main page view model that only sets its title when constructed.
 */
using Common.CoreStandard.ViewModel;

namespace Belralio.ViewModel
{
    public class MainPageViewModel : BaseViewModel
    {
        public MainPageViewModel()
        {
            Title = "Belralio";
        }
    }
}
