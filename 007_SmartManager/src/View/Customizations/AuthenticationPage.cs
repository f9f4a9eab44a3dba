/*
 * Sets the view model's logo image before the base page's load handling runs.
 */
using Common.CoreStandard.Controls;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace SmartManager.View.Customizations
{
    public class AuthenticationPage : Common.CoreStandard.View.AuthenticationPage
    {
        override protected async void OnLoaded()
        {
            ViewModel.LogoImage = "logo_icon_300.png";

            base.OnLoaded();
        }
    }
}
