/*
 * Declares an empty view model class for the message page.
 */
using Common.CoreStandard.ViewModel;

namespace SmartManager.ViewModel
{
    public class MessagePageViewModel : BaseViewModel
    {
    }
}
