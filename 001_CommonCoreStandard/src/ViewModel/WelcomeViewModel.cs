/*
 * Holds the label and button texts and the button color of the welcome page as bindable
 * properties. Each setter raises a change notification, so derived view models can set their own
 * values at any time.
 */
using Xamarin.Forms;
using AppResources = Common.CoreStandard.Properties.Resources;

namespace Common.CoreStandard.ViewModel
{
    /// <summary>
    /// Texts of the first-run welcome page; the applications set their own in derived view models.
    /// </summary>
    public class WelcomeViewModel : BaseViewModel
    {
        private string _firstLabelText;
        private string _secondLabelText;
        /// <summary>
        /// The button shows the login text and the application's main color until a derived view
        /// model sets others. Color.Default is used when no application is current yet.
        /// </summary>
        private string _authButtonText = AppResources.Login;
        private Color _authButtonColor = ApplicationBase.Current?.MainAppColor ?? Color.Default;

        public string FirstLabelText
        {
            get { return _firstLabelText; }
            set { SetPropertyChanged(ref _firstLabelText, value); }
        }

        public string SecondLabelText
        {
            get { return _secondLabelText; }
            set { SetPropertyChanged(ref _secondLabelText, value); }
        }

        public string AuthButtonText
        {
            get { return _authButtonText; }
            set { SetPropertyChanged(ref _authButtonText, value); }
        }

        public Color AuthButtonColor
        {
            get { return _authButtonColor; }
            set { SetPropertyChanged(ref _authButtonColor, value); }
        }
    }
}
