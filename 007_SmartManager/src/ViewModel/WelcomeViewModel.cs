/*
 * Fills the shared welcome screen's texts from this app's localized resources and takes the button
 * color from the running application's main color, all in the constructor.
 */
using Properties = SmartManager.Properties;

namespace SmartManager.ViewModel
{
    internal class WelcomeViewModel: Common.CoreStandard.ViewModel.WelcomeViewModel
    {        
        public WelcomeViewModel()
        {
            Title = Properties.Resources.Welcome;
            FirstLabelText = Properties.Resources.AppDescription;
            SecondLabelText = Properties.Resources.PleaseLogIn;
            AuthButtonText = Properties.Resources.EnterCaps;
            AuthButtonColor = Common.CoreStandard.ApplicationBase.Current.MainAppColor;
        }

    }
}
