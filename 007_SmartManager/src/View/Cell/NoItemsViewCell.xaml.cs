/*
 * A plain ViewCell whose constructor only builds the layout declared in its XAML file.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SmartManager.View.Cell
{
    public partial class NoItemsViewCell : ViewCell
    {
        public NoItemsViewCell()
        {
            InitializeComponent();
        }
    }
}
