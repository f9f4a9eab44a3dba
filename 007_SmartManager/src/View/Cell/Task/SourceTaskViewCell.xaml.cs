/*
 * Declares a view cell whose content is defined in compiled XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SmartManager.View.Cell.Task
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SourceTaskViewCell : Common.CoreStandard.Controls.NonSelectableViewCell
    {
        public SourceTaskViewCell()
        {
            // Loads the markup's controls, which exist only after this call.
            InitializeComponent();
        }
    }
}
