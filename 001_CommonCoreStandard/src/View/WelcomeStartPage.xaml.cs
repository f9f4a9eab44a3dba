using System;
using Common.CoreStandard.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Common.CoreStandard.View
{
    /// <summary>
    /// First-run page with the application's welcome texts; its button opens the sign-in.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WelcomeStartPage : WelcomeStartPageXaml
    {
        public WelcomeStartPage()
        {
            InitializeComponent();
        }

        async void onAuthButtonClicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new AuthenticationPage());
        }
    }

    /// <summary>
    /// Takes the welcome view model the application registered with the DependencyService.
    /// </summary>
    public class WelcomeStartPageXaml : BaseContentPage<WelcomeViewModel>
    {
        public WelcomeStartPageXaml()
            : base(DependencyService.Get<WelcomeViewModel>() ?? new WelcomeViewModel())
        {
        }
    }
}
