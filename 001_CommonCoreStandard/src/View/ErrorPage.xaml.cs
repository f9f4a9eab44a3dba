/*
 * Shows the given message through ErrorViewModel, whose view model the generic base creates.
 */
using Common.CoreStandard.ViewModel;
using Xamarin.Forms.Xaml;

namespace Common.CoreStandard.View
{
    /// <summary>
    /// Shows an error message.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ErrorPage : ErrorPageXaml
    {
        public ErrorPage(string message)
        {
            // The message goes on the view model before the XAML is loaded.
            ViewModel.ErrorMessage = message;
            InitializeComponent();
        }
    }

    public class ErrorPageXaml : BaseContentPage<ErrorViewModel>
    {
    }
}
