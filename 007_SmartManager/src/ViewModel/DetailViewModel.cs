/*
 * Shared base for detail rows such as comments. It adds nothing to BaseViewModel.
 */
using Common.CoreStandard.ViewModel;

namespace SmartManager.ViewModel
{
    public class DetailViewModel : BaseViewModel
    {
        public DetailViewModel()
        {

        }
    }

}
