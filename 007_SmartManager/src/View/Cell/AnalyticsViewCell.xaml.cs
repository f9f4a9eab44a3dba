/*
 * Code-behind for a XAML-compiled cell derived from NonSelectableViewCell.
 */
using Common.CoreStandard.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SmartManager.View.Cell
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AnalyticsViewCell : NonSelectableViewCell
    {
        /// <summary>
        /// Builds the cell's visual tree from its XAML.
        /// </summary>
        public AnalyticsViewCell() => InitializeComponent();
    }
}
