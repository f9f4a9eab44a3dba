/*
 * Adds no members to BaseViewModel; its constructor only calls the base one.
 */
using Xamarin.Forms;
using Common.CoreStandard.Helpers;
using Common.CoreStandard.Model;

namespace Common.CoreStandard.ViewModel
{
    public class MobileIDPageViewModel : BaseViewModel
    {
        public MobileIDPageViewModel() : base()
        {
        }
	}
}
