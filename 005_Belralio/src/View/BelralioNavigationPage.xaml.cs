/*
 * Root navigation page: builds its layout, shows a MainPage wrapped in a navigation page as the
 * detail, and runs app initialization when it first appears.
 */
using Common.CoreStandard.Helpers;
using Common.CoreStandard.ViewModel;
using Belralio.ViewModel;
using Xamarin.Forms;

namespace Belralio.View
{
    public partial class BelralioNavigationPage : NavigationPageBase
    {
        private bool _firstAppearing = true;

        public BelralioNavigationPage()
        {
            InitializeComponent();

            InitNavigationPage();
        }

        public override void SetDetailPage()
        {
            Detail = new MainPage().WithinNavigationPage(true);
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            if (!_firstAppearing) return;

            await InitHelper.Init();

            // Cleared only after Init finishes, so later appearances skip initialization.
            _firstAppearing = false;
        }
    }
}
