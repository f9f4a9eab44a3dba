/*
 * Code-behind for a XAML-compiled view cell whose layout comes entirely from its markup.
 */
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SmartManager.View.Cell.Task
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CaseViewCell : Common.CoreStandard.Controls.NonSelectableViewCell
    {
        public CaseViewCell()
        {
            // Builds the XAML-declared content, so it must run before any named element is used.
            InitializeComponent();
        }
    }
}
