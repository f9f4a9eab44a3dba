/*
 * Binds a menu page to MenuPageViewModel through the generic base page; its constructor adds
 * nothing.
 */
using Common.CoreStandard.ViewModel;
using SmartManager.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

 namespace SmartManager.View
{
	public class MenuPageXaml : MainBaseContentPage<MenuPageViewModel>
	{
		public MenuPageXaml ()
		{
			
		}
	}
}
