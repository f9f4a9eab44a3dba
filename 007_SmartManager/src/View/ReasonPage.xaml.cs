/*
 * Shows a modal page that asks for a text reason, placing the given title in both the phone and
 * tablet labels. Done checks the reason, raises OnReasonAdded with it, and closes the page; Cancel
 * closes without raising anything.
 */
using System;
using System.Threading.Tasks;
using Common.CoreStandard;
using SmartManager.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SmartManager.View
{
    public partial class ReasonPage : ReasonPageXaml
    {

        /// <summary>
        /// Called on every disappearance, after Done or Cancel alike; its return value is ignored.
        /// </summary>
        public Func<object> OnDisappearingEvent = null;

        public event EventHandler<ReasonEventArgs> OnReasonAdded;
        public ReasonPage(string title, string emptyError)
        {
            InitializeComponent();

            base.ViewModel.EmptyError = emptyError;
            lblTitle.Text = lblTitleTablet.Text = title;
        }
        protected override void OnLoaded()
        {
            base.OnLoaded();
            // Waits 250 ms on the main thread before focusing the editor.
            Device.BeginInvokeOnMainThread(async () => { await Task.Delay(250); reasonEditor.Focus(); });
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            reasonEditor.Unfocus();
            if (OnDisappearingEvent != null)
            {
                OnDisappearingEvent();
            }
        }
        private async void onCancelClicked(object sender, EventArgs e)
        {
            await Navigation.PopModalAsync();
        }

        private async void onDoneClicked(object sender, EventArgs e)
        {
            // Only null or empty text is rejected, so a whitespace-only reason passes.
            if (string.IsNullOrEmpty(ViewModel.Reason))
            {
                ApplicationBase.Current.ShowToast(ViewModel.EmptyError, Acr.UserDialogs.ToastPosition.Bottom);
                return;
            }
            // Raised before the modal is popped.
            OnReasonAdded?.Invoke(this, new ReasonEventArgs(ViewModel.Reason));
            await Navigation.PopModalAsync();
        }
    }
}
