/*
 * Xamarin.Forms list cell variant, likewise built only from compiled XAML with no code-behind
 * logic.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SmartManager.View.Cell.Menu
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuGroupEmptyCell : ViewCell
    {
        public MenuGroupEmptyCell ()
        {
            // Loads the XAML-declared views when the cell is constructed.
            InitializeComponent ();
        }
    }
}
