/*
 * Modal page where the user picks a key, enters a password and an optional two-factor code, and
 * passes the choice back through the view model's AfterKeySelected callback before closing itself.
 * The constructor preselects the key remembered in Settings and falls back to the first key. The
 * two-factor button clears the clipboard and launches an external signing app. When the
 * application resumes after a successful launch, any clipboard text is pasted into the two-factor
 * entry.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Common.CoreStandard.Controls;
using Common.CoreStandard.Helpers;
using Common.CoreStandard.Interfaces;
using Common.CoreStandard.Model;
using Common.CoreStandard.Tools;
using Common.CoreStandard.ViewModel;
using Acr.UserDialogs;
using Xamarin.Essentials;

namespace Common.CoreStandard.View
{
    public partial class DepositSignPage : DepositSignPageXaml
    {
        #region Private

        /// <summary>
        /// Set only when the external app launch succeeded, and cleared by onResume so that later
        /// resumes leave the entry alone.
        /// </summary>
        private bool _afterDepositSignAppLaunched;

        #endregion

        #region Events

        public Func<object> OnDisappearingEvent;

        #endregion Events

        #region Constructors

        public DepositSignPage() : base()
        {
            //for xaml preview
        }

        public DepositSignPage(DepositSignViewModel viewModel) : base(viewModel)
        {
            InitializeComponent();

            // Looks for the key whose name matches the stored setting.
            var selectedKeyInfo = viewModel.Keys.FirstOrDefault(key => key.KeyName.CompareEx(Settings.DepositSignKeyName));
            if (selectedKeyInfo != null) KeyPicker.SelectedItem = selectedKeyInfo;
            else
            {
                var firstKeyInfo = viewModel.Keys.FirstOrDefault();
                KeyPicker.SelectedItem = firstKeyInfo;
                // When Keys is empty, nothing is selected and the stored name becomes null.
                Settings.DepositSignKeyName = firstKeyInfo?.KeyName;
            }
        }

        #endregion Constructors

        #region Overridden Methods

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The resume handler is attached only while the page is visible and removed again in
            // OnDisappearing.
            ApplicationBase.Current.OnResumeEvent += onResume;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            ApplicationBase.Current.OnResumeEvent -= onResume;
            OnDisappearingEvent?.Invoke();
        }

        #endregion Overridden Methods

        #region Events

        async void onResume(object sender, EventArgs e)
        {
            if (_afterDepositSignAppLaunched)
            {
                if (Clipboard.HasText)
                    TwoFactorEntry.Text = await Clipboard.GetTextAsync();

                _afterDepositSignAppLaunched = false;
            }
        }

        #endregion Events

        #region Event Handlers

        async void customButtonClicked(object sender, EventArgs e)
        {
            // Both a selected key and a non-blank password are required, but the two-factor code
            // is not checked.
            if (!(KeyPicker.SelectedItem is KeyInfoViewModel selectedKeyInfo) || string.IsNullOrWhiteSpace(ViewModel.Password))
            {
                UserDialogs.Instance.Toast(Properties.Resources.DepositSignEnterKeyAndPassword);
                return;
            }

            var signResult = new DepositSignKeySelectedResult
            {
                KeyInfo = selectedKeyInfo,
                Password = ViewModel.Password,
                TwoFactorCode = ViewModel.TwoFactorCode,
                Success = true
            };

            // The callback runs before the modal is popped, and Success is always true on this
            // path.
            ViewModel.AfterKeySelected?.Invoke(signResult);
            await Navigation.PopModalAsync();
        }

        private void keyPickerSelectedIndexChanged(object sender, EventArgs e)
        {
            // On iOS, unfocusing the picker closes it once a choice is made.
            if (Device.RuntimePlatform == Device.iOS)
                KeyPicker.Unfocus();
        }

        private async void onTwoFactorButtonClicked(object sender, EventArgs e)
        {
            // Emptying the clipboard first means that text found on resume was placed there after
            // the launch rather than left from before.
            await Clipboard.SetTextAsync(string.Empty);

            var appUrl = Device.RuntimePlatform == Device.Android ? "depositsign.com" : "depositsign://";
            _afterDepositSignAppLaunched = await DependencyService.Get<IAppHandler>().LaunchApp(appUrl);
            // If the launch fails, the platform's store page for the app is opened instead.
            if (!_afterDepositSignAppLaunched)
            {
                var appStoreUrl = Device.RuntimePlatform == Device.Android
                    ? "market://details?id=depositsign.com"
                    : "https://apps.apple.com/us/app/depositsign/id1520024085";
                await Launcher.TryOpenAsync(new Uri(appStoreUrl));
            }
        }

        #endregion Event Handlers
    }
}
