/*
 * Backs a build-time-compiled XAML content view that adds no behavior beyond loading its markup.
 */
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SmartManager.View.Cell.Task
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SourceOrientedTaskViewTemplate : ContentView
    {
        public SourceOrientedTaskViewTemplate()
        {
            // Creates the elements declared in the XAML, which don't exist before this call.
            InitializeComponent();
        }
    }
}
