/*
 * Code-behind for a comment-entry cell. While the cell appears, app-wide messages focus or unfocus
 * the editor, and a tap runs the add-comment command of the bound view model.
 */
using System;
using Common.CoreStandard;
using Xamarin.Forms;

namespace SmartManager.View.Cell
{
    public partial class AddCommentViewCell : ViewCell
    {
        public AddCommentViewCell() => InitializeComponent();

        protected override void OnAppearing()
        {
            base.OnAppearing();

            MessagingCenter.Subscribe<ApplicationBase>(Helpers.Settings.MessagingSubscriber,
                "FocusCommentAction",
                (sender) => { newMessageEditor.Focus(); });

            MessagingCenter.Subscribe<ApplicationBase>(Helpers.Settings.MessagingSubscriber,
                "UnfocusCommentAction",
                (sender) => { newMessageEditor.Unfocus(); });
        }

        void onAddCommentTapped(object sender, EventArgs e)
        {
            var context = (ViewModel.AddCommentViewModel)BindingContext;

            // A null binding context skips the command. A context of another type makes the cast
            // throw.
            context?.AddCommentCommand.Execute(context.Comment);
        }
    }
}
