/*
 * Defines a list view cell for a source-oriented task, with its layout declared in compiled XAML
 * and its base behaviour inherited from NonSelectableViewCell.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Common.CoreStandard.Controls;
using Syncfusion.XForms.Buttons;
using Xamarin.Essentials;

namespace SmartManager.View.Cell.Task
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SourceOrientedTaskViewCell : NonSelectableViewCell
    {
        /// <summary>
        /// Constructs an instance of the <see cref="SourceOrientedTaskViewCell"/> class.
        /// </summary>
        public SourceOrientedTaskViewCell()
        {
            // Builds the XAML-declared children, so code touching named elements must run after
            // this call.
            InitializeComponent();
        }
    }
}
