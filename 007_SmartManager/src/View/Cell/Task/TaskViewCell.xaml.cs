/*
 * Code-behind for a view cell whose layout is declared in XAML and compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SmartManager.View.Cell.Task
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TaskViewCell : Common.CoreStandard.Controls.NonSelectableViewCell
    {
        public TaskViewCell()
        {
            // Builds the XAML-declared elements; without this call the cell stays empty.
            InitializeComponent();
        }
    }
}
