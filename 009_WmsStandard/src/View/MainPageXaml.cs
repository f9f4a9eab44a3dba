/*
 * Non-generic tabbed page base binding MainPageViewModel through BaseTabbedPage.
 */
using Common.CoreStandard.ViewModel;
using WmsStandard.ViewModel;
using Xamarin.Forms;

namespace WmsStandard.View
{
	public class MainPageXaml : BaseTabbedPage<MainPageViewModel>
	{
	}
}
