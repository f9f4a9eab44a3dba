/*
 * Code-behind for a Xamarin.Forms list cell whose XAML layout is compiled at build time.
 */
using Common.CoreStandard.Converters;
using SmartManager.Converters;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SmartManager.View.Cell.Task
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SubtaskViewCell : ViewCell
    {
        public SubtaskViewCell()
        {
            // Builds the cell's content from its XAML; without this call the cell has none.
            InitializeComponent();
        }
    }
}
