/*
 * A ContentView whose content comes entirely from its XAML markup, compiled at build time, with no
 * logic of its own.
 */
using MR.Gestures;
using SmartManager.Converters;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SmartManager.View.Cell.Task
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SourceTaskCompactViewTemplate : ContentView
    {
        public SourceTaskCompactViewTemplate()
        {
            // Builds the elements declared in the XAML, and named elements stay null until this
            // call runs.
            InitializeComponent();
        }
    }
}
