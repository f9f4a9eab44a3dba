/*
 * Fills the shared welcome screen from the base WelcomeViewModel with this app's localized texts:
 * the title, a description line, a prompt to log in and the sign-in button caption.
 */
using Common.CoreStandard.Controls;
using Common.CoreStandard.ViewModel;
using Xamarin.Forms;
using Belralio.Resources;
using Belralio.Repository;
using Belralio.View;
using Belralio.Factory;

namespace Belralio.ViewModel
{
    public class WelcomeViewModel : Common.CoreStandard.ViewModel.WelcomeViewModel
    {
        public WelcomeViewModel()
        {
            Title = BelralioResources.Welcome;

            FirstLabelText = BelralioResources.BelralioDescription;
            SecondLabelText = BelralioResources.PleaseLogIn;
            AuthButtonText = BelralioResources.EnterCaps;
        }
    }
}
