/*
 * Shows a caller-supplied HTML string on a page by wrapping it in a web view source and setting it
 * on the page's view model.
 */
using SmartManager.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SmartManager.Properties;

namespace SmartManager.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HtmlDescriptionPage : HtmlDescriptionPageXaml
    {
        public HtmlDescriptionPage(string html)
        {
            InitializeComponent();
            // No BaseUrl is set, so relative links in the HTML have no base.
            ViewModel.HtmlDescriptionSource = new HtmlWebViewSource { Html = html };
        }
    }

    /// <summary>
    /// Closes the generic base page over HtmlDescriptionPageViewModel, giving the page a
    /// non-generic base type.
    /// </summary>
    public class HtmlDescriptionPageXaml : Common.CoreStandard.ViewModel.BaseContentPage<HtmlDescriptionPageViewModel> { }
}
