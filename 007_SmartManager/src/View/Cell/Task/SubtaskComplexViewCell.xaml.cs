/*
 * A Xamarin.Forms list cell whose layout is declared in XAML that is compiled at build time.
 */
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SmartManager.View.Cell.Task
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SubtaskComplexViewCell : ViewCell
    {
        public SubtaskComplexViewCell()
        {
            // Builds the controls from that XAML; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
