/*
 * Gives a menu row visual tap feedback: once bound to a MenuItemViewModel, it attaches a handler
 * that, on iOS only, fades the background to light gray and back, 200 ms each way.
 */
using Common.CoreStandard.Helpers;
using SmartManager.ViewModel;
using Syncfusion.XForms.BadgeView;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SmartManager.View.Cell.Menu
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuItemCell : Grid
    {
        public MenuItemCell()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            if (BindingContext is MenuItemViewModel menuItemViewModel)
            {
                // Subscribes only while Tap has no handler, so rebinding the same view model
                // doesn't stack duplicate flashes.
                if (menuItemViewModel.Tap == null)
                {
                    menuItemViewModel.Tap += async (sender, e) =>
                    {
                    if (Device.RuntimePlatform == "iOS")
                    {
                        await CustomAnimation.ColorTo(this, Color.Transparent, Color.FromHex("#dbdae1"), c => BackgroundColor = c, 200);
                        // Awaited after the first fade, so the return fade starts only once the
                        // gray is reached.
                        await CustomAnimation.ColorTo(this, Color.FromHex("#dbdae1"), Color.Transparent, c => BackgroundColor = c, 200);
                    }
                };
                }
            }
        }
    }
}
