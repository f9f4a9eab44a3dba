/*
 * Code-behind for a StackLayout built from compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SmartManager.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StatusView : StackLayout
    {
        public StatusView()
        {
            // Loads the XAML-declared children; without it the layout stays empty.
            InitializeComponent();
        }
    }
}
