using Xamarin.Forms.Xaml;

namespace SmartManager.View.Cell
{
    /// <summary>
    /// Header of a group of subtasks: the name of the user the subtasks come from.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SubtaskGroupViewCell : Common.CoreStandard.Controls.NonSelectableViewCell
    {
        public SubtaskGroupViewCell()
        {
            InitializeComponent();
        }
    }
}
