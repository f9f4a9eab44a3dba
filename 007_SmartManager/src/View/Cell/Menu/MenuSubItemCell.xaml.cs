/*
 * Menu sub-item cell that, when bound to a MenuItemViewModel, hooks its Tap to flash a highlight
 * background on iOS.
 */
namespace SmartManager.View.Cell.Menu
{
	using System;

	using Xamarin.Forms;
	using Xamarin.Forms.Xaml;
	using SmartManager.ViewModel;
	using Common.CoreStandard.Helpers;

	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MenuSubItemCell : Grid
	{
		public MenuSubItemCell()
		{
			InitializeComponent();
		}

		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();
			var vm = BindingContext as MenuItemViewModel;
			// Skipped if Tap already has a handler, so binding the same view model again adds no
			// second flash.
			if (vm != null && vm.Tap == null)
			{
				//set the action so that selection color is shown while tapping the Cell
				vm.Tap += async (sender, e) =>
				{
					if (Device.RuntimePlatform == Device.iOS)
					{
						// Awaited in sequence: fade to the highlight colour, then back to
						// transparent.
						await CustomAnimation.ColorTo(this, Color.Transparent, Color.FromHex("#dbdae1"), c => this.BackgroundColor = c);
						await CustomAnimation.ColorTo(this, Color.FromHex("#dbdae1"), Color.Transparent, c => this.BackgroundColor = c);
					}
				};
			}
		}
	}
}
