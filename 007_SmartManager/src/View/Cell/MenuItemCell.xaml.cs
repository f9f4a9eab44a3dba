/*
 * Menu list cell that builds its XAML layout and derives from NonHighlightViewCell rather than
 * ViewCell.
 */
using SmartManager.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SmartManager.View.Cell
{
    public partial class MenuItemCell : NonHighlightViewCell
    {
        public MenuItemCell()
        {
            InitializeComponent();
        }
    }
}
