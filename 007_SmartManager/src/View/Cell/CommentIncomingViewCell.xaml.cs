/*
 * Defines a non-selectable cell for incoming comments whose tap sends an "UnfocusCommentAction"
 * message from the current application through MessagingCenter.
 */
using Common.CoreStandard;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SmartManager.View.Cell
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CommentIncomingViewCell : Common.CoreStandard.Controls.NonSelectableViewCell
    {
        public CommentIncomingViewCell()
        {
            // Runs before the recognizer is attached because View is read below.
            this.InitializeComponent();

            TapGestureRecognizer svGestureOnTap = new TapGestureRecognizer();
            svGestureOnTap.Tapped += (s, e) => { MessagingCenter.Send(ApplicationBase.Current, "UnfocusCommentAction"); };
            View.GestureRecognizers.Add(svGestureOnTap);
        }
    }
}
