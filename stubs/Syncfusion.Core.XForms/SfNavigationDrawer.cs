// Stand-in for Syncfusion SfNavigationDrawer (Syncfusion.Core.XForms): the main view, with the drawer's view below it while open.
using Syncfusion.XForms;
using Xamarin.Forms;

namespace Syncfusion.SfNavigationDrawer.XForms
{
	public class SfNavigationDrawer : ContentView
	{
		public static readonly BindableProperty IsOpenProperty = Bindable.Create<SfNavigationDrawer, bool>(nameof(IsOpen), changed: d => d._drawer.IsVisible = d.IsOpen);

		readonly ContentView _main = new ContentView();
		readonly ContentView _drawer = new ContentView { IsVisible = false };

		public SfNavigationDrawer()
		{
			// The drawer is stacked below the main view, not slid over it as in Syncfusion.
			Content = new StackLayout { Spacing = 0, Children = { _main, _drawer } };
		}

		public View ContentView { get => _main.Content; set => _main.Content = value; }
		public View DrawerContentView { get => _drawer.Content; set => _drawer.Content = value; }
		public bool IsOpen { get => (bool)GetValue(IsOpenProperty); set => SetValue(IsOpenProperty, value); }

		public void ToggleDrawer() => IsOpen = !IsOpen;
	}
}
