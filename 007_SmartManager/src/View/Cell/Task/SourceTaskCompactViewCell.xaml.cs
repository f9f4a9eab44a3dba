/*
 * Code-behind for a compact Xamarin.Forms view cell whose layout is defined in compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Common.CoreStandard.Controls;

namespace SmartManager.View.Cell.Task
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SourceTaskCompactViewCell : NonSelectableViewCell
    {
        public SourceTaskCompactViewCell()
        {
            // Builds the cell's child views from the XAML; without this call the cell stays empty.
            InitializeComponent();
        }
    }
}
