using System.Linq;
using Common.CoreStandard.ViewModel;
using Xamarin.Forms;
using AppResources = Common.CoreStandard.Properties.Resources;

namespace Common.CoreStandard.View
{
    /// <summary>
    /// Sign-in page: a tab to sign in (with links to the alternative ways) and a tab with the web-service addresses. A
    /// sign-in started here opens the application's main page.
    /// </summary>
    public class AuthenticationPage : BaseTabbedPage<AuthenticationViewModel>
    {
        public AuthenticationPage()
            : base(DependencyService.Get<AuthenticationViewModel>(DependencyFetchTarget.NewInstance) ?? new AuthenticationViewModel())
        {
            Title = ApplicationBase.Current.AppName;
            Children.Add(new LoginPage(ViewModel) { Title = AppResources.Login });
            Children.Add(new UrlSettingsPage());

            MessagingCenter.Subscribe<ApplicationBase>(this, "AuthenticationComplete", sender => onAuthenticationComplete());
            MessagingCenter.Subscribe<ApplicationBase>(this, "AuthenticatedByTempPass", sender =>
            {
                if (isShown)
                {
                    MessagingCenter.Send(ApplicationBase.Current, "AuthenticationComplete");
                }
            });
        }

        /// <summary>
        /// Whether this page is in the application's current navigation and nothing modal covers it.
        /// </summary>
        bool isShown => Navigation.ModalStack.Count == 0 && Application.Current.MainPage?.Navigation.NavigationStack.Contains(this) == true;

        protected override void OnLoaded()
        {
            base.OnLoaded();

            if (string.IsNullOrEmpty(ViewModel.LogoImage))
            {
                ViewModel.LogoImage = "logo.png";
            }
        }

        /// <summary>
        /// A page opened over this one is a sign-in page (signature, one-time password, Mobile ID...).
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ViewModel.IsSigningIn = true;
        }

        void onAuthenticationComplete()
        {
            if (!ViewModel.IsSigningIn || !isShown)
            {
                return;
            }

            ViewModel.IsSigningIn = false;
            ApplicationBase.Current.GotoMainPage();
        }
    }
}
