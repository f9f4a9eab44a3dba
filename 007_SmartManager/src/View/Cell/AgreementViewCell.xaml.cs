/*
 * Loads the cell's XAML layout, then swaps the root view's gesture recognizers for one bare tap
 * recognizer.
 */
using Xamarin.Forms;

namespace SmartManager.View.Cell
{
    public partial class AgreementViewCell : ViewCell
    {
        public AgreementViewCell()
        {
            InitializeComponent();
            // Clearing first leaves exactly one recognizer, and this code gives it no command or
            // Tapped handler.
            View.GestureRecognizers.Clear();
            View.GestureRecognizers.Add(new TapGestureRecognizer());
        }
    }
}
