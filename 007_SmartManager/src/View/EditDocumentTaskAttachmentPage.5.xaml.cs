using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using SmartManager;
using SmartManager.Controls;
using Common.BindingModel;
using Common.ViewModel;

namespace SmartManager.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditDocumentTaskAttachmentPage : EditDocumentTaskAttachmentPageXaml
    {
        /// <summary>
        /// The page's layout is declared in XAML and compiled at build time rather than parsed at
        /// runtime.
        /// </summary>
        public EditDocumentTaskAttachmentPage()
        {
            // Builds the declared layout; named elements stay null until this call returns.
            InitializeComponent();
        }
    }
}
