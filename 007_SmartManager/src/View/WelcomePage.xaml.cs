/*
 * Start screen shown without a navigation bar, which times how long it stays visible and sends
 * that duration to the tracker when it disappears. The demo button checks the default URL, saves
 * the result, and logs in with the demo credentials behind a loading indicator. It moves to the
 * main page when the stored settings report an authenticated user. The project button opens a URL
 * entry page and passes its UrlAdded event on as FirstProjectConnected.
 */
using System;
using Common.CoreStandard;
using Common.CoreStandard.Helpers;
using Common.CoreStandard.WebService;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using Page = Xamarin.Forms.Page;

namespace SmartManager.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WelcomePage : ContentPage
    {
        /// <summary>
        /// Set on each appearance, so the reported time covers only the latest visible span.
        /// </summary>
        private DateTime startTime;

        public WelcomePage()
        {
            InitializeComponent();

            logo.Source = "logo_icon_300.png";

            Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);

            On<iOS>().SetLargeTitleDisplay(LargeTitleDisplayMode.Never);
            On<iOS>().SetUseSafeArea(true);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            startTime = DateTime.Now;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Sends the TimeSpan text, e.g. "00:00:05" for a five-second visit.
            FirebaseTracker.SendEvent(GetType().Name, "Time", (DateTime.Now - startTime).ToString());
        }

        /// <summary>
        /// Handles the <see cref="E:DemoButton_OnClicked" /> event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private async void DemoButton_OnClicked(object sender, EventArgs e) {
            
            var url = await ConnectionHelper.CheckConnection(ApplicationBase.Current.DefaultUrl, true);
            Settings.Url = url;

            var logResult = await LoginHelper.Login(App.DemoUser, App.DemoPassword, false, url).ExecuteWithLoading(Common.CoreStandard.Properties.Resources.SigningIn);
            // A null or failed result only shows a toast when a reason is present; the method then
            // continues.
            if(logResult == null || !logResult.Success) {
                if(!string.IsNullOrEmpty(logResult?.FailReason)) {
                    ApplicationBase.Current.ShowToast(logResult.FailReason);
                }
            }

            // Navigation reads the stored flag rather than logResult.
            if(Settings.IsAutenticated) {
                ApplicationBase.Current.GotoMainPage();
            }
        }

        /// <summary>
        /// Handles the <see cref="E:MyProjectButton_OnClicked" /> event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void MyProjectButton_OnClicked(object sender, EventArgs e) {
            var urlPage = new Common.CoreStandard.View.UrlAddPage();
            // Each click builds a new page with its own handler.
            urlPage.UrlAdded += (o, args) => {
                FirstProjectConnected?.Invoke(this, EventArgs.Empty);
            };

            Navigation.PushAsync(urlPage);
        }

        public event EventHandler<EventArgs> FirstProjectConnected;
    }
}
