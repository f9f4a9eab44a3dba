/*
 * Code-behind for a Xamarin.Forms view whose constructor builds its XAML-declared layout.
 */
using Xamarin.Forms;

namespace SmartManager.View.Cell.Task
{
    public partial class SourceTaskViewTemplate : ContentView
    {
        public SourceTaskViewTemplate()
        {
            InitializeComponent();

        }
    }
}
