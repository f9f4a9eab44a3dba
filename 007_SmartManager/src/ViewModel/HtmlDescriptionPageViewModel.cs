/*
 * Holds an HTML web view source together with a flag that says whether it has any HTML to show.
 */
using Common.CoreStandard.ViewModel;
using Xamarin.Forms;

namespace SmartManager.ViewModel
{
    public class HtmlDescriptionPageViewModel : BaseViewModel
    {
        private HtmlWebViewSource _htmlDescriptionSource;
        private bool _hasHtmlDescription;

        public HtmlWebViewSource HtmlDescriptionSource
        {
            get => _htmlDescriptionSource;
            set
            {
                SetPropertyChanged(ref _htmlDescriptionSource, value);
                // The flag follows the source: a null source or empty Html gives false, so
                // bindings can hide the view.
                HasHtmlDescription = !string.IsNullOrEmpty(value?.Html);
            }
        }

        public bool HasHtmlDescription
        {
            get => _hasHtmlDescription;
            set => SetPropertyChanged(ref _hasHtmlDescription, value);
        }
    }
}
