/*
 * Runs a sign-in page where the user authenticates with a file key, a hardware key, a mobile ID or
 * a remote signing account, and places the chosen key into the view model, whose SignIn command
 * performs the login. The constructor wires the pickers and the SignedIn handler and clears the
 * stored user id. For the remote account type, it loads keys either with a saved token or through
 * a modal auth page. depositSignAuth polls a local flag every 500 ms until the modal's login,
 * cancel or disappear callback clears it. A two-factor code launched from an external app is read
 * back from the clipboard on the next resume.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Common.CoreStandard.Controls;
using Common.CoreStandard.Helpers;
using Common.CoreStandard.Interfaces;
using Common.CoreStandard.Model;
using Common.CoreStandard.Tools;
using Common.CoreStandard.ViewModel;
using EUSignStandardCommon;
using EUSignStandardCommon.Model;
using Plugin.NetStandardStorage;
using Plugin.NetStandardStorage.Abstractions.Interfaces;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AppResources = Common.CoreStandard.Properties.Resources;

namespace Common.CoreStandard.View
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SignatureLoginPage
	{
		/// <summary>
		/// Set only when the external signing app launched successfully. onResume consumes it once,
		/// so the clipboard is read on the first resume after a launch and not again.
		/// </summary>
		bool _afterDepositSignAppLaunched;

		public SignatureLoginPage()
		{
			InitializeComponent();

			Title = $"{AppResources.SignInBy} {AppResources.ES}";

			centerPicker.SelectedIndexChanged += onCenterChanged;
			pkPicker.SelectedIndexChanged += onKeyChanged;

			// PopAsync is not awaited, so the "AuthenticationComplete" message is sent on the
			// application object while the pop is still in progress.
			ViewModel.SignedIn += (sender, args) =>
			{
				Navigation.PopAsync();
				MessagingCenter.Send(ApplicationBase.Current, "AuthenticationComplete");
			};

			//При каждом открытие страницы обнуляем 
			Settings.UserId = string.Empty;

			// Only the initially selected type loads keys here; later switches go through
			// signTypePickerSelectedIndexChanged. fillDepositSignKeys is async void, so the
			// constructor does not wait for it.
			if (ViewModel.SelectedSignType.SignType == SignType.DepositSign)
			{
				fillDepositSignKeys();
			}

			// Blocks the constructor until the view model's appearing logic has finished.
			AsyncHelpers.RunSync(async () => await ViewModel.OnAppearinng());
		}

		/// <summary>
		/// Event raised when this page is displayed. 
		/// For example, when going back to this page after a detail page has been displayed.
		/// </summary>
		protected override void OnAppearing()
		{
			base.OnAppearing();
			// This is paired with the removal in OnDisappearing, so a page that is not shown does
			// not react to app resume.
			ApplicationBase.Current.OnResumeEvent += onResume;
			if (Device.RuntimePlatform == Device.Android)
			{
				// Hardware key notifications are subscribed only on Android, and only while this
				// page is shown.
				SignatureManager.HardwareKeysChanged += onHardwareKeysChanged;
			}

		}

		/// <summary>
		/// Event raised when this page is no longer displayed.
		/// For example, when a detail page is displayed.
		/// </summary>
		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			ApplicationBase.Current.OnResumeEvent -= onResume;
			if (Device.RuntimePlatform == Device.Android)
			{
				SignatureManager.HardwareKeysChanged -= onHardwareKeysChanged;
			}
		}

		async void onResume(object sender, EventArgs e)
        {
            if (_afterDepositSignAppLaunched)
            {
                // onTwoFactorButtonClicked empties the clipboard before launching the app, so any
                // text found here is taken as the code copied in that app.
                if (Clipboard.HasText)
                {
                    TwoFactorEntry.Text = await Clipboard.GetTextAsync();
                }

                _afterDepositSignAppLaunched = false;
            }
        }

		/// <summary>
		/// Switching on initializes USB and reads the connected keys. Switching off clears the key
		/// and restores the "not specified" caption.
		/// </summary>
		void onHardwareKeyOnToggled(object sender, ToggledEventArgs e)
		{
			if (e.Value)
			{
				SignatureManager.InitUsb();
				setHardwareKey();
			}
			else
			{
				ViewModel.Key = null;
				ViewModel.KeyName = $"{AppResources.Key} {AppResources.NotSpecifiedLower}";
			}
		}

		async void onSpecifyKeyClicked(object sender, EventArgs e)
		{
			// On iOS no file picker is used. Files in the signing storage directory are listed
			// into pkPicker in KeysFiles order, and focusing the picker opens the list. The
			// selection is then handled by onKeyChanged. An empty folder leaves the picker
			// unchanged.
			if (Device.RuntimePlatform == Device.iOS)
			{
				var storage = new Plugin.NetStandardStorage.Implementations.FileSystem();

				var folders = storage.GetFolderFromPath(SignatureManager.GetStorageDirectory());

				var files = folders.GetFiles();

				ViewModel.KeysFiles = files.ToList();

				if (ViewModel.KeysFiles != null && ViewModel.KeysFiles.Any())
				{
					pkPicker.Items.Clear();
					foreach (var file in ViewModel.KeysFiles)
					{
						pkPicker.Items.Add(file.Name);
					}
					pkPicker.Focus();
				}

				return;
			}

			// On other platforms storage permission is required; if it is refused, the method
			// returns without doing anything.
			var permission = await PermissionsHelper.CheckAndSetPermission(Plugin.Permissions.Abstractions.Permission.Storage);
			if (!permission)
			{
				return;
			}

			var fileData = await Plugin.CustomFilePicker.CrossFilePicker.Current.PickFile();

			if (fileData != null)
			{
				await Task.Delay(200);

				ViewModel.KeyName = fileData.FileName;

				// The whole picked file is held in memory as the key data, and the file name
				// doubles as the key name.
				ViewModel.Key = new PrivateKey { KeyData = fileData.DataArray, Name = fileData.FileName };
			}
		}

		void onPasswordCompleted(object sender, EventArgs e)
		{
			ViewModel.SignIn.Execute(null);
		}

		void onHardwareKeysChanged(object sender, EventArgs eventArgs)
		{
			setHardwareKey();
		}

		/// <summary>
		/// Requests Bluetooth permissions first, then on Android both the always and the
		/// when-in-use location permissions; their results are not checked. Keys are read under a
		/// loading dialog and the first one is taken. If no keys come back, only the caption
		/// resets, and any previously set Key stays.
		/// </summary>
		async void setHardwareKey()
		{
			var bluetoothProvider = DependencyService.Get<IBluetoothProvider>();
			await bluetoothProvider.CheckPermissions();

			if (Device.RuntimePlatform == Device.Android)
			{
				var alwaysLocation = await Xamarin.Essentials.Permissions.CheckStatusAsync<Xamarin.Essentials.Permissions.LocationAlways>();
				if (alwaysLocation != PermissionStatus.Granted)
				{
					alwaysLocation = await Xamarin.Essentials.Permissions.RequestAsync<Xamarin.Essentials.Permissions.LocationAlways>();
				}
				var permissionStatus = await Xamarin.Essentials.Permissions.CheckStatusAsync<Xamarin.Essentials.Permissions.LocationWhenInUse>();
				if (permissionStatus != PermissionStatus.Granted)
				{
					permissionStatus = await Xamarin.Essentials.Permissions.RequestAsync<Xamarin.Essentials.Permissions.LocationWhenInUse>();
				}
			}

			var keys = await SignatureManager.GetHardwareKeys().ExecuteWithLoading(AppResources.ReadingHardwareKeys);
			if (keys == null || keys.Count == 0)
			{
				ViewModel.KeyName = $"{AppResources.Key} {AppResources.NotSpecifiedLower}";
			}
			else
			{
				var hardwareKey = keys[0];
				ViewModel.KeyName = hardwareKey.Name;
				ViewModel.Key = hardwareKey;
			}
		}

		void onKeyChanged(object o, EventArgs eventArgs)
		{
			var index = pkPicker.SelectedIndex;
			if (index < 0)
			{
				return;
			}

			// Picker items mirror KeysFiles in order, so the index maps directly. The bound check
			// keeps an index past the list end from throwing.
			if (pkPicker.SelectedIndex < ViewModel.KeysFiles.Count)
			{
				ViewModel.KeyFile = ViewModel.KeysFiles[index];
			}
		}

		void onCenterChanged(object o, EventArgs eventArgs)
		{
			var index = centerPicker.SelectedIndex;
			if (index < 0)
			{
				return;
			}

			// centerPicker's items are expected to follow the order of KCCs, so index 2 selects
			// KCCs[2].
			ViewModel.CertificationCenter = ViewModel.KCCs[index];
		}

		async void fillDepositSignKeys()
		{
			// With a saved token, keys are fetched directly. If the fetch fails or returns no
			// keys, control falls through to the interactive sign-in, which replaces the token.
			if (!string.IsNullOrEmpty(Settings.DepositSignToken))
			{
				var keysResult = await DepositSignHelper.GetKeys().ExecuteWithLoading(AppResources.DepositSignKeysAreLoading);
				if (keysResult.Success && keysResult.KeysInfo != null && keysResult.KeysInfo.Any())
				{
					ViewModel.IsDepositSignKeyControlsVisible = true;
					ViewModel.DepositSignAccountButtonText = AppResources.ChangeDepositSignAccount;
					fillDepositSignKeys(keysResult.KeysInfo);
					return;
				}
			}

			await fillKeysFromDepositSignAuthRequest();
		}

		/// <summary>
		/// Keys without certificate information are skipped. The first remaining key is preselected
		/// (null if none remain), and the picker is re-measured so its size fits the new text.
		/// </summary>
		void fillDepositSignKeys(List<KeyInfo> keyInfos)
		{
			ViewModel.DepositSignKeys.Clear();

			foreach (var keyInfo in keyInfos)
			{
				var certificate = keyInfo.CertificatesInformation?.FirstOrDefault();
				if (certificate != null)
				{
					ViewModel.DepositSignKeys.Add(new KeyInfoViewModel
					{
						KeyName = keyInfo.KeyName,
						Organisation = certificate.Org,
						SubjectTitle = certificate.SubjectTitle,
						CertificationInformation = certificate,
					});
				}
			}

			var firstKeyInfo = ViewModel.DepositSignKeys.FirstOrDefault();
			DepositSignKeyPicker.SelectedItem = firstKeyInfo;

			pickerInvalidateMeasure(DepositSignKeyPicker);
		}

		async Task fillKeysFromDepositSignAuthRequest()
		{
			// depositSignAuth hides this dialog while the modal is open and shows it again
			// afterwards; the dialog is finally hidden below.
			var loading = UserDialogs.Instance.Loading(AppResources.DepositSignAccountEntering);

			var authResult = await depositSignAuth(loading);

			loading.Hide();

			// Both failure branches reset to the logged-out state: the key list is emptied, the
			// key controls are hidden and the button offers login.
			if (!authResult.Success)
			{
				ViewModel.DepositSignKeys.Clear();
				ViewModel.IsDepositSignKeyControlsVisible = false;
				ViewModel.DepositSignAccountButtonText = AppResources.LoginDepositSignAccount;
				UserDialogs.Instance.Toast(authResult.ErrorMessage);
				return;
			}

			if (authResult.KeysInfo == null || !authResult.KeysInfo.Any())
			{
				ViewModel.DepositSignKeys.Clear();
				ViewModel.IsDepositSignKeyControlsVisible = false;
				ViewModel.DepositSignAccountButtonText = AppResources.LoginDepositSignAccount;
				UserDialogs.Instance.Toast(AppResources.DepositSignFailedGetKeys);
				return;
			}

			ViewModel.IsDepositSignKeyControlsVisible = true;
			ViewModel.DepositSignAccountButtonText = AppResources.ChangeDepositSignAccount;

			fillDepositSignKeys(authResult.KeysInfo);
		}

		/// <summary>
		/// Three callbacks end the wait. AfterLogin stores the result and its token. The cancel
		/// button sets a canceled message. Disappearing without either of those sets the canceled
		/// message unless the stored result already reports success.
		/// </summary>
		async Task<DepositSignAuthResult> depositSignAuth(IProgressDialog loading)
		{
			var authRequestResult = new DepositSignAuthResult();

			var authPageIsOpen = true;

            var authPage = new DepositSignAuthPage(new DepositSignAuthViewModel
            {
                AfterLogin = authResult =>
                {
                    authRequestResult = authResult;
                    Settings.DepositSignToken = authResult.Token;
                    authPageIsOpen = false;
                    return null;
                }
            });

            authPage.OnDisappearingEvent = () =>
            {
                if (authPageIsOpen)
                {
                    if (!authRequestResult.Success)
                    {
                        authRequestResult.ErrorMessage = AppResources.OperationCanceled;
                    }

                    authPageIsOpen = false;
                }

                return null;
            };

            authPage.AddCancelButton(null, null, (sender, e) =>
			{
				authRequestResult.ErrorMessage = AppResources.OperationCanceled;
				authPageIsOpen = false;
				return;
			});

			// The loading dialog would otherwise cover the modal auth page.
			loading.Hide();

			Navigation.SmartPushModal(authPage.WithinNavigationPage());

			// Because of polling, the result returns up to half a second after the modal closes.
			while (authPageIsOpen)
			{
				await Task.Delay(500);
			}

			loading.Show();

			return authRequestResult;
		}

		void pickerInvalidateMeasure(Picker picker)
		{
			// Finds InvalidateMeasure among VisualElement's declared methods by name and invokes
			// it on the picker to force a new layout pass. If no such method is found, nothing
			// happens.
			var invalidateMeasure = typeof(VisualElement).GetTypeInfo().DeclaredMethods.FirstOrDefault(x => x.Name == "InvalidateMeasure");
			invalidateMeasure?.Invoke(picker, null);
		}

		void signTypePickerSelectedIndexChanged(object sender, EventArgs e)
		{
			var signType = SignTypePicker.SelectedItem as SignTypeViewModel;
			if (signType == null)
			{
				return;
			}

			// Each case sets the three mode flags so that exactly one is true. Only the
			// remote-account case reloads keys, while the other cases hide its key controls. Any
			// other sign type leaves all flags unchanged.
			switch (signType.SignType)
			{
				case SignType.DepositSign:
					ViewModel.IsDepositSign = true;
					ViewModel.IsEds = false;
					ViewModel.IsMobileID = false;
					fillDepositSignKeys();
					break;
				case SignType.MobileId:
					ViewModel.IsDepositSign = false;
					ViewModel.IsDepositSignKeyControlsVisible = false;
					ViewModel.IsEds = false;
					ViewModel.IsMobileID = true;
					break;
				case SignType.FileKey:
					ViewModel.IsDepositSign = false;
					ViewModel.IsDepositSignKeyControlsVisible = false;
					ViewModel.IsEds = true;
					ViewModel.IsMobileID = false;
					break;
			}
		}

		void depositSignKeyPickerSelectedIndexChanged(object sender, EventArgs e)
		{
			var picker = sender as Picker;
			if (picker != null)
			{
				pickerInvalidateMeasure(picker);
			}
		}

		async void depositSignChangeAccountClicked(object sender, EventArgs e)
		{
			// Confirmation is asked only when a token exists and keys are shown. Otherwise, or
			// after the user confirms, the token is cleared and a fresh sign-in is forced.
			if (!string.IsNullOrEmpty(Settings.DepositSignToken)
				&& ViewModel.IsDepositSignKeyControlsVisible)
			{
				var sure = await DisplayAlert(AppResources.DepositSignAccountExit,
											  AppResources.DepositSignAccountExitSure,
											  AppResources.Exit,
											  AppResources.Cancel);
				if (!sure)
				{
					return;
				}
			}

			Settings.DepositSignToken = string.Empty;

			await fillKeysFromDepositSignAuthRequest();
		}

		async void onTwoFactorButtonClicked(object sender, EventArgs e)
        {
            await Clipboard.SetTextAsync(string.Empty);

            // Android and iOS use different identifiers to launch the external app.
            var appInstallUri = Device.RuntimePlatform == Device.Android
                                    ? $"depositsign.com"
                                    : $"depositsign://";

            // The result is stored so that onResume knows whether to read the clipboard.
            _afterDepositSignAppLaunched = await DependencyService.Get<IAppHandler>().LaunchApp(appInstallUri);

			// If the app could not be launched, the platform's store page for it is opened
			// instead.
			if (!_afterDepositSignAppLaunched)
			{
                var appInstallUrl = Device.RuntimePlatform == Device.Android
                                        ? $"market://details?id=depositsign.com"
                                        : $"https://apps.apple.com/us/app/depositsign/id1520024085";

				await Launcher.TryOpenAsync(new Uri(appInstallUrl));
			}
		}
	}
}
