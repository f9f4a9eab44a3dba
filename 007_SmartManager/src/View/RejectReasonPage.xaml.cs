/*
 * Popup that asks for a rejection reason. Tapping the button with empty text shows a toast;
 * otherwise it closes itself, waits 200 ms, then runs the caller's command with the reason text as
 * its parameter.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;

using Acr.UserDialogs;

using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using SmartManager.Properties;

namespace SmartManager.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RejectReasonPage : PopupPage
    {
        private readonly ICommand _rejectCommand;
        private string _emptyError;

        public RejectReasonPage(ICommand rejectCommand, string title, string okButtonLabel, string emptyError)
        {
            // Must come before the assignments below, because it creates titleLabel, rejectButton
            // and reasonEditor from the XAML.
            InitializeComponent();

            titleLabel.Text = title;
            rejectButton.Text = okButtonLabel;
            _emptyError = emptyError;
            _rejectCommand = rejectCommand;
        }

        private async void onRejectClicked(object sender, EventArgs e)
        {
            var reason = reasonEditor.Text;

            // Whitespace-only text is not empty here, so it passes through to the command.
            if (string.IsNullOrEmpty(reason))
            {
                // The popup stays open so the user can type a reason.
                UserDialogs.Instance.Toast(_emptyError);
            }
            else
            {
                //pop it
                await Navigation.PopPopupAsync(true);

                //wait
                await Task.Delay(200);

                //exec
                _rejectCommand?.Execute(reason);
            }
        }
    }
}
