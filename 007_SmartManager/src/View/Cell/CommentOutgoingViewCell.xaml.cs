/*
 * Loads the compiled XAML layout, then makes any tap on the cell's view broadcast
 * "UnfocusCommentAction" through MessagingCenter, sent from the current application.
 */
using Common.CoreStandard;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SmartManager.View.Cell
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CommentOutgoingViewCell : ViewCell
    {
        public CommentOutgoingViewCell()
        {
            InitializeComponent();

            var tap = new TapGestureRecognizer();
            tap.Tapped += (s, e) =>
            {
                // Only subscribers registered for this message name with a matching sender type
                // receive it.
                MessagingCenter.Send(ApplicationBase.Current, "UnfocusCommentAction");                
            };
            View.GestureRecognizers.Add(tap);
        }
    }
}
