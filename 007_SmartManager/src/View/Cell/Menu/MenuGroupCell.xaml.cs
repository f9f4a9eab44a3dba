/*
 * Xamarin.Forms list cell whose layout is defined entirely in its compiled XAML markup.
 */
using SmartManager.Converters;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SmartManager.View.Cell.Menu
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuGroupCell : ViewCell
    {
        public MenuGroupCell ()
        {
            // Creates the views declared in the XAML; without it the cell stays blank.
            InitializeComponent ();
        }
    }
}
