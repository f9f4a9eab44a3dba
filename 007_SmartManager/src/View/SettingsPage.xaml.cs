/*
 * Runs the settings screen where the user picks a signing method and its keys, the language, the
 * card and subtask templates and the delegated user, and can upload logs or log out. The
 * constructor fills the pickers from the view model. It attaches each picker's change handler only
 * after setting the initial index, so the startup selection triggers no action. The sign-type
 * handler removes and re-adds groups of table cells to reshape the section, using cell lists
 * captured before anything is removed. _firstAppearing separates the constructor's quiet loading
 * from loading started later by the user.
 */
using Acr.UserDialogs;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using System.Linq;
using Common.CoreStandard;
using Common.CoreStandard.Helpers;
using Common.CoreStandard.Interfaces;
using Common.CoreStandard.Model;
using Common.CoreStandard.Tools;
using Common.CoreStandard.View;
using Common.CoreStandard.ViewModel;
using Common.CoreStandard.WebService;
using SmartManager.ViewModel;
using EUSignStandardCommon;
using EUSignStandardCommon.Model;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Xaml;
using Plugin.SimpleLogger;
using Plugin.NetStandardStorage.Abstractions.Interfaces;
using Plugin.Permissions.Abstractions;
using Xamarin.Essentials;
using File = Xamarin.Essentials.FileResult;

namespace SmartManager.View
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SettingsPage : SettingsPageXaml
	{
		/// <summary>
		/// Index of the last key the view model accepted in KeyPicker, or -1 when none. The
		/// KeyPicker handler compares against it to ignore repeated selections, and restores it
		/// after the "add new" entry or a failed selection.
		/// </summary>
		private int _selectedKeyIndex = -1;
		/// <summary>
		/// Each list holds the cells of one sign type. They are filled before the constructor
		/// removes any cell, so signTypePickerSelectedIndexChanged can later add back cells that
		/// are no longer in the section.
		/// </summary>
		private readonly List<ViewCell> _edsViewCells = new List<ViewCell>();
		private readonly List<ViewCell> _mobileIdViewCells = new List<ViewCell>();
		private readonly List<ViewCell> _depositSignViewCells = new List<ViewCell>();
		private readonly List<ViewCell> _hardwarwKeysViewCells = new List<ViewCell>();
		private readonly List<ViewCell> _edsCentersViewCells = new List<ViewCell>();

		/// <summary>
		/// Stays true while the constructor runs and is cleared at its end or inside
		/// fillDepositSignKeys. While it is true, Deposit Sign loading falls back to the login
		/// state instead of starting an authentication, and the sign-type handler skips key
		/// loading.
		/// </summary>
		private bool _firstAppearing = true;

		public SettingsPage()
		{
			InitializeComponent();

			Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetLargeTitleDisplay(On<iOS>(), Xamarin.Forms.PlatformConfiguration.iOSSpecific.LargeTitleDisplayMode.Never);

			_mobileIdViewCells.Add(OperatorViewCell);
			_mobileIdViewCells.Add(PhoneNumberViewCell);

			_edsCentersViewCells.Add(CertificationCenterViewCell);
			_edsViewCells.Add(KeyViewCell);

			_depositSignViewCells.Add(DepositSignKeyViewCell);
			_depositSignViewCells.Add(DepositSignChangeAccountViewCell);

			_hardwarwKeysViewCells.Add(ChooseHardwareKeyViewCell);

			// Keeps only the cells of the current sign type. DepositSign and MobileID also drop
			// the certification center cell, while Eds and HardwareKey keep it, matching what the
			// sign-type handler adds back later.
			var signType = ViewModel.SelectedSignType.SignType;
			switch (signType)
			{
				case SignType.DepositSign:
					EdsTableSection.Remove(OperatorViewCell);
					EdsTableSection.Remove(PhoneNumberViewCell);
					EdsTableSection.Remove(CertificationCenterViewCell);
					EdsTableSection.Remove(KeyViewCell);
					EdsTableSection.Remove(ChooseHardwareKeyViewCell);
					break;

				case SignType.MobileID:
					EdsTableSection.Remove(CertificationCenterViewCell);
					EdsTableSection.Remove(KeyViewCell);
					EdsTableSection.Remove(DepositSignKeyViewCell);
					EdsTableSection.Remove(DepositSignChangeAccountViewCell);
					EdsTableSection.Remove(ChooseHardwareKeyViewCell);
					break;

				case SignType.Eds:
					EdsTableSection.Remove(OperatorViewCell);
					EdsTableSection.Remove(PhoneNumberViewCell);
					EdsTableSection.Remove(DepositSignKeyViewCell);
					EdsTableSection.Remove(DepositSignChangeAccountViewCell);
					EdsTableSection.Remove(ChooseHardwareKeyViewCell);
					break;

				case SignType.HardwareKey:
					EdsTableSection.Remove(OperatorViewCell);
					EdsTableSection.Remove(PhoneNumberViewCell);
					EdsTableSection.Remove(DepositSignKeyViewCell);
					EdsTableSection.Remove(DepositSignChangeAccountViewCell);
					EdsTableSection.Remove(KeyViewCell);
					break;
			}

			loadLanguageOptions();
			// Maps the stored culture to its display name and selects that entry. If the name is
			// not among LanguageOptions, IndexOf gives -1 and the picker shows no selection.
			string selectedLanguageName = ViewModel.LanguageDictionary[Settings.Culture];
			LanguagePicker.SelectedIndex = ViewModel.LanguageOptions.IndexOf(selectedLanguageName);

			// The new language reaches the view model before the restart prompt. Declining only
			// unfocuses the picker and does not undo the choice.
			LanguagePicker.SelectedIndexChanged += async (sender, arguments) =>
			{
				ViewModel.SelectNewLanguage(LanguagePicker.SelectedIndex);

				var result = await UserDialogs.Instance.ConfirmAsync(Properties.Resources.NeedReloadApp,
					Properties.Resources.CloseAppSure,
					Properties.Resources.Yes,
					Properties.Resources.No);
				if (result)
					DependencyService.Get<IApplicationProvider>().Close();
				else
					LanguagePicker.Unfocus();
			};

			fillPrivateKeys();
			// fillPrivateKeys must run first because it puts the items in the picker. The chained
			// assignment stores the same index in the picker and in _selectedKeyIndex.
			_selectedKeyIndex = KeyPicker.SelectedIndex = ViewModel.GetPrivateKeyIndex();

			KeyPicker.SelectedIndexChanged += async (sender, arguments) =>
			{
				// Fix Xamarin bug: On iOS after PrivateKayTapped not Tapped event will spawn immediately
				if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS)
					KeyPicker.Unfocus();

				// Setting SelectedIndex from inside this handler fires it again. This check ends
				// those repeat calls, both for -1 and for a restored index equal to
				// _selectedKeyIndex.
				if (KeyPicker.SelectedIndex < 0 || KeyPicker.SelectedIndex == _selectedKeyIndex)
					return;

				// The last item is the "add new" entry appended by fillPrivateKeys. For example,
				// with two keys the items are key0, key1, add new, so index 2 opens the file
				// dialog, and the previous index is put back.
				if (KeyPicker.SelectedIndex == KeyPicker.Items.Count - 1)
				{
					showAddKeyDialog();
					KeyPicker.SelectedIndex = _selectedKeyIndex;
					return;
				}

				string keyName = ViewModel.PrivateKeysNames[KeyPicker.SelectedIndex];

				// On success the new index is remembered. On failure the picker and the stored
				// index both become -1, and the handler's repeat call returns at the first check.
				var result = await ViewModel.SelectKey(keyName);
				if (result)
				{
					_selectedKeyIndex = KeyPicker.SelectedIndex;
				}
				else
				{
					KeyPicker.SelectedIndex = _selectedKeyIndex = -1;
				}
			};

			if (signType == SignType.HardwareKey)
			{ 
				// fillHardwareKey is async void, so the constructor does not wait for it. It reads
				// keys without a loading dialog, and HardwareKeyTitle is updated once the read
				// completes.
				ViewModel.UseHardwareKey = true;

				Plugin.SimpleLogger.CrossSimpleLogger.Current.Info(String.Format("({0:dd.MM.yyyy HH:mm:ss:fff}) fillHardwareKey() from  constructor SettingsPage()", DateTime.Now));

				fillHardwareKey(true);
			}

			loadCardsTemplates();
			string selectedCardsTemplateName = ViewModel.CardsTemplateDictionary[Helpers.Settings.CurrentCardsTemplate];
			CardsTemplatePicker.SelectedIndex = ViewModel.CardsTemplates.IndexOf(selectedCardsTemplateName);

			// Changing the template only informs the user that tasks need refreshing. Nothing is
			// reloaded here.
			CardsTemplatePicker.SelectedIndexChanged += (sender, arguments) =>
			{
				ViewModel.SelectCardsTemplate(CardsTemplatePicker.SelectedIndex);

				ApplicationBase.Current.ShowToast(Properties.Resources.NeedRefreshTasks);
			};

			loadSubtasksTemplates();
			string selectedSubtasksTemplateName = ViewModel.SubtasksTemplateDictionary[Helpers.Settings.CurrentSubtasksTemplate];
			SubtasksTemplatePicker.SelectedIndex = ViewModel.SubtasksTemplates.IndexOf(selectedSubtasksTemplateName);

			SubtasksTemplatePicker.SelectedIndexChanged += (sender, arguments) =>
			{
				ViewModel.SelectSubtasksTemplate(SubtasksTemplatePicker.SelectedIndex);
			};

			if (signType == SignType.DepositSign)
			{
				// Blocks the constructor until the Deposit Sign keys are loaded. Because
				// _firstAppearing is still true, a missing token or an empty key list leads to the
				// login state instead of an authentication request. The key cell is then removed,
				// leaving only the account cell.
				AsyncHelpers.RunSync(async () =>
				{
					await fillDepositSignKeys();

					if (ViewModel.IsDepositSignLoginButton)
						EdsTableSection.Remove(DepositSignKeyViewCell);
				});
			}


			// From here on, a sign type chosen in the picker loads its keys right away.
			_firstAppearing = false;

			// Loads certification centers synchronously. Outside test mode, centers flagged IsTest
			// are dropped; in test mode all are kept. Each center is shown by its first name, so
			// picker indices match KeyCertificationCenters. Any exception is swallowed, which
			// leaves the picker empty. The handler is attached after the initial index is set, so
			// startup does not write CurrentCenter.
			AsyncHelpers.RunSync(async () =>
			{
				try
				{
					bool isTest = GlSignHelper.IsTest(Settings.GlSign);
					List<KCC> certificationCenters = await CertificationUpdateHelper.UpdateCertification(isTest);

					ViewModel.KeyCertificationCenters =
						new ObservableCollection<KCC>(certificationCenters
							.Where(c => isTest || !c.IsTest));

					foreach (var keyCertificationCenter in ViewModel.KeyCertificationCenters)
					{
						CenterPicker.Items.Add(keyCertificationCenter.Names[0]);
					}

					CenterPicker.SelectedIndex = ViewModel.GetCurrentCenterIndex();
					CenterPicker.SelectedIndexChanged += CentrSelectedIndexChanged;
				}
				catch
				{
				}
			});
		}

		private void loadLanguageOptions()
		{
			// The picker items are added in the order of LanguageOptions, so the index passed to
			// SelectNewLanguage refers to the same entry.
			ViewModel.LoadLanguageOptions();

			foreach (string languageName in ViewModel.LanguageOptions)
			{
				LanguagePicker.Items.Add(languageName);
			}
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();

			// Removing first keeps the handler from being attached twice.
			CenterPicker.SelectedIndexChanged -= CentrSelectedIndexChanged;
			CenterPicker.SelectedIndexChanged += CentrSelectedIndexChanged;
			if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.Android)
			{
				// Hardware key change notifications are subscribed only on Android, and only while
				// this page is shown. Each notification re-reads the connected keys with a loading dialog.
				SignatureManager.HardwareKeysChanged += onHardwareKeysChanged;
			}
		}

		protected override void OnDisappearing()
		{
			// The handler is attached again in OnAppearing when the page reappears.
			CenterPicker.SelectedIndexChanged -= CentrSelectedIndexChanged;
			// Runs on every platform. Removing a handler that was never added does nothing, so
			// this is harmless outside Android.
			SignatureManager.HardwareKeysChanged -= onHardwareKeysChanged;

			base.OnDisappearing();
		}

		private void CentrSelectedIndexChanged(object sender, object arguments)
		{
			// Picker indices line up with KeyCertificationCenters because the constructor added
			// the items in that collection's order.
			ViewModel.CurrentCenter = ViewModel.KeyCertificationCenters[CenterPicker.SelectedIndex];
		}

		private void loadCardsTemplates()
		{
			// Items follow the order of CardsTemplates, which the constructor uses with IndexOf to
			// find the stored template.
			ViewModel.LoadCardsTemplate();

			foreach (string option in ViewModel.CardsTemplates)
			{
				CardsTemplatePicker.Items.Add(option);
			}
		}


		private void loadSubtasksTemplates()
		{
			// Items follow the order of SubtasksTemplates, matching the index passed to
			// SelectSubtasksTemplate.
			ViewModel.LoadSubtasksTemplate();

			foreach (string option in ViewModel.SubtasksTemplates)
			{
				SubtasksTemplatePicker.Items.Add(option);
			}
		}

		private void fillPrivateKeys()
		{
			// Keys are listed per storage user and server. Clearing the items first lets addNewKey
			// call this again without duplicating entries. Indices 0 to n-1 match
			// PrivateKeysNames, and index n is the "add new" entry.
			ViewModel.PrivateKeysNames = SignatureManager.GetPrivateKeysNames(Settings.StorageUserId, Settings.ServerId);

			KeyPicker.Items.Clear();

			foreach (string keyName in ViewModel.PrivateKeysNames)
			{
				KeyPicker.Items.Add(keyName);
			}

			KeyPicker.Items.Add(Common.CoreStandard.Properties.Resources.AddNew);
		}

		private async void fillHardwareKey(bool onBackGround)
		{
			// On Android, location permission is requested when it is not already granted. The
			// keys are read whatever the result of that request.
			await DependencyService.Get<IBluetoothProvider>().CheckPermissions();

			if (Device.RuntimePlatform == Device.Android)
			{
				var status = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
				if (status != Xamarin.Essentials.PermissionStatus.Granted)
				{
					status = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
				}
			}

			List<HardwareKey> hardwareKeys;
			// onBackGround true reads without a loading dialog, as the constructor does. Calls
			// from user actions and change notifications show one.
			if (onBackGround)
			{
				hardwareKeys = await SignatureManager.GetHardwareKeys();
			}
			else
			{
				hardwareKeys = await (SignatureManager.GetHardwareKeys().ExecuteWithLoading(SmartManager.Properties.Resources.ReadingHardwareKeys));
			}
			// With no keys or a null list, the title shows "not connected" and the view model's
			// key is cleared. Otherwise only the first key found is used.
			if (hardwareKeys == null || hardwareKeys.Count == 0)
			{
				HardwareKeyTitle.Text = SmartManager.Properties.Resources.NotConnected;
				ViewModel.HardwareKey = null;
			}
			else
			{
				var startupHardwareKey = hardwareKeys[0];
				HardwareKeyTitle.Text = startupHardwareKey.Name;
				ViewModel.HardwareKey = startupHardwareKey;
			}
		}
		private void onHardwareKeysChanged(object sender, EventArgs eventArgs)
		{
			Plugin.SimpleLogger.CrossSimpleLogger.Current.Info(String.Format("({0:dd.MM.yyyy HH:mm:ss:fff}) fillHardwareKey() from onHardwareKeysChanged", DateTime.Now));

			// Re-reads the connected hardware keys with a loading dialog whenever the signature
			// manager reports a change.
			fillHardwareKey(false);
		}
		private void PrivateKayTapped(object sender, EventArgs e)
		{
			// With no stored keys the picker would contain only the "add new" entry, so the file
			// dialog opens directly.
			if (ViewModel.PrivateKeysNames.Any())
				KeyPicker.Focus();
			else
			{
				showAddKeyDialog();
			}
		}

		/// <summary>
		/// Needs storage permission and returns silently without it. The chosen file is read fully
		/// into memory, and its name and bytes go to addNewKey.
		/// </summary>
		private async void showAddKeyDialog()
		{
			// Read and write files permission are needed for load certification after reboot application
			var hasPermission = await PermissionsHelper.CheckAndSetPermission(Permission.Storage);
			if (!hasPermission)
				return;

			try
			{
				File result = await FilePicker.PickAsync();
				if (result != null)
				{
					await Task.Delay(500); //To temporary fix freez on ios while animation before FilePicker active close
					Stream stream = await result.OpenReadAsync();

					var data = new byte[] { };
					using (MemoryStream memoryStream = new MemoryStream())
					{
						stream.CopyTo(memoryStream);
						data = memoryStream.ToArray();
					};

					addNewKey(result.FileName, data);
				}
			}
			catch (Exception ex)
			{
				// Builds one trace string from the whole InnerException chain, joined by "==>".
				// For example, an outer and one inner exception give "outerTrace==>innerTrace".
				// Only the outer message is logged as the error text.
				string strTrace = ex.StackTrace;
				Exception ex1 = ex;
				while (true)
				{
					if (ex1.InnerException == null)
						break;
					else
					{
						ex1 = ex1.InnerException;
						strTrace += "==>" + ex1.StackTrace;
					}
				}

				Plugin.SimpleLogger.CrossSimpleLogger.Current.Info(String.Format("({0:dd.MM.yyyy HH:mm:ss:fff}) FilePicker Key choose - Error: {1}", DateTime.Now, ex.Message));
				Plugin.SimpleLogger.CrossSimpleLogger.Current.Info(String.Format("({0:dd.MM.yyyy HH:mm:ss:fff}) FilePicker Key choose - StackTrace: {1}", DateTime.Now, strTrace));
			}
		}

		private async void iOSKeyChose(Object item)
		{
			if (item == null)
				return;

			// Expects a ListItem whose Id holds an IFile. The file is opened for reading and
			// copied completely into memory before the key is added.
			var listItem = item as Model.ListItem;

			IFile file = (IFile)listItem.Id;

			byte[] data;
			using (var stream = file.Open(FileAccess.Read))
			{
				using (MemoryStream memoryStream = new MemoryStream())
				{
					stream.CopyTo(memoryStream);
					data = memoryStream.ToArray();
				}
			}

			if (data == null)
			{
				ApplicationBase.Current.ShowToast(SmartManager.Properties.Resources.ErrorWhileFileOpening);
				return;
			}

			addNewKey(file.Name, data);
		}

		private async void addNewKey(string name, byte[] data)
		{
			// Certification data is refreshed before the key is saved. After a successful save,
			// the index is cleared so the next handler call cannot match it. The items are
			// rebuilt, and the saved key is then selected by name. That selection fires the
			// KeyPicker handler, which runs SelectKey for the new key.
			await CertificationUpdateHelper.UpdateCertification(GlSignHelper.IsTest(Settings.GlSign));
			if (await SignatureManager.SavePrivateKey(name, data, null, Settings.StorageUserId, Settings.ServerId))
			{
				KeyPicker.SelectedIndex = _selectedKeyIndex = -1;
				fillPrivateKeys();
				KeyPicker.SelectedIndex = ViewModel.GetPrivateKeyIndex(name);
			}
		}

		private async void onDelegateUserTapped(object sender, EventArgs e)
		{
			// Users are fetched under a loading dialog. With none, an alert is shown instead of
			// opening the chooser.
			List<User> users = await ViewModel.GetDelegatedUsers().ExecuteWithLoading(SmartManager.Properties.Resources.UsersLoading);
			if (users == null || users.Count == 0)
			{
				await DisplayAlert(null,
					SmartManager.Properties.Resources.NoOneHasDelegatedRightsToYouYet,
					SmartManager.Properties.Resources.Ok);
				return;
			}

			var chooseUserPage = new ChooseUserPage(new ObservableCollectionFast<User>(users), Common.CoreStandard.Properties.Resources.ChooseUser, SmartManager.Properties.Resources.UserEllipsis);
			chooseUserPage.AddCancelButton();
			// A choice with no user is ignored. Otherwise the user is applied and the modal
			// chooser is closed on the main thread.
			chooseUserPage.OnUserChoosed += (o, args) =>
			{
				if (args.CurrentUser != null)
				{
					delegatedUserSelected(args.CurrentUser);
					Device.BeginInvokeOnMainThread(async () => await Navigation.PopModalAsync());
				}
			};

			await Navigation.PushModalAsync(chooseUserPage.WithinNavigationPage(false));
		}

		private async void delegatedUserSelected(User user)
		{
			// Choosing the current delegated user again does nothing.
			if (ViewModel.DelegatedUser.Id == user.Id)
			{
				return;
			}

			var delegatedUserChanged = await ViewModel.ChangeDelegatedUser(user).ExecuteWithLoading(SmartManager.Properties.Resources.UserChanging);

			// On success, messages are broadcast through MessagingCenter so subscribers refresh
			// the authenticated user and reload folders. On failure a toast is shown.
			if (delegatedUserChanged)
			{
				MessagingCenter.Send(ApplicationBase.Current, "UpdateAuthenticatedUser");
				MessagingCenter.Send(ApplicationBase.Current, "ReloadFoldersAction");
			}
			else
			{
				ApplicationBase.Current.ShowToast(SmartManager.Properties.Resources.CantChangeUser);
			}
		}

		private async void onDelegateRightsTapped(object sender, EventArgs e)
		{
			// Opens the rights delegation page modally, inside a navigation page with a cancel
			// button.
			var delegateRightsPage = new DelegateRightsPage();
			delegateRightsPage.AddCancelButton();

			await Navigation.PushModalAsync(delegateRightsPage.WithinNavigationPage(false));
		}

		private void onUploadLogTapped(object sender, EventArgs e)
		{
			LogHelper.UploadLogActions();
		}

		/// <summary>
		/// Closes this page, which is shown modally.
		/// </summary>
		private void onDoneClicked(object sender, EventArgs e)
		{
			Navigation.PopModalAsync();
		}

		private void useHardwareKeyOnToggled(object sender, ToggledEventArgs e)
		{
			Plugin.SimpleLogger.CrossSimpleLogger.Current.Info(String.Format("({0:dd.MM.yyyy HH:mm:ss:fff}) useHardwareKeyOnToggled", DateTime.Now));

			// Turning the switch on initializes USB. Turning it off triggers nothing here.
			if (e.Value)
			{
				SignatureManager.InitUsb();
			}
		}

		/// <summary>
		/// Asks for confirmation first. If the root of the main navigation stack is a
		/// TabletMainPage, its message subscriptions are removed and its pages are popped. Then the
		/// stored user, folder and task state is reset, all local Realm data is deleted, and the
		/// registration flow starts. Realm only allows RemoveAll inside a write transaction, hence
		/// the Write call.
		/// </summary>
		protected async void LogoutUser()
		{
			var answer = await DisplayAlert(Common.CoreStandard.Properties.Resources.ApplicationExit, Common.CoreStandard.Properties.Resources.ExitSure, Common.CoreStandard.Properties.Resources.Exit, Common.CoreStandard.Properties.Resources.Cancel);
			if (!answer)
				return;

			//clear data of tablet
			if (ApplicationBase.Current.MainPage.Navigation.NavigationStack.Any())
			{
				if (ApplicationBase.Current.MainPage.Navigation.NavigationStack[0] is TabletMainPage tablet)
				{
					tablet.UnsubscribeMessages();
					await tablet.Navigation.PopAsync(); //clear tabpages

					MessagingCenter.Unsubscribe<ApplicationBase>(Helpers.Settings.MessagingSubscriber, "ReloadFoldersAction");
					MessagingCenter.Unsubscribe<ApplicationBase>(Helpers.Settings.MessagingSubscriber, "RefreshFoldersAsyncAction");
					MessagingCenter.Unsubscribe<ApplicationBase>(Helpers.Settings.MessagingSubscriber, "UpdateActiveFolderCountAction");
					MessagingCenter.Unsubscribe<ApplicationBase>(Helpers.Settings.MessagingSubscriber, "UpdateAllFolderCountAction");
					MessagingCenter.Unsubscribe<ApplicationBase>(Helpers.Settings.MessagingSubscriber, "CaseFoldersChangedAction");
					MessagingCenter.Unsubscribe<ApplicationBase>(Helpers.Settings.MessagingSubscriber, "UpdateAuthenticatedUser");
					MessagingCenter.Unsubscribe<ApplicationBase>(Helpers.Settings.MessagingSubscriber, "UserLogout");
				}
			}

			Helpers.Settings.CurrentUser = null;
			Helpers.Settings.CurrentFolder = string.Empty;
			Helpers.Settings.CurrentCaseFolder = "0";
			Helpers.Settings.CurrentTaskId = -1;
			Settings.Properties = null;
			Settings.IsPropertiesLoaded = false;

			var realm = SmartManager.Helpers.RealmHelper.GetInstance();
			realm.Write(() => {
				realm.RemoveAll();
			});

			LoginHelper.Logout();

			ApplicationBase.Current.StartRegistrationFlow();
		}

		private void onLogoutTapped(object sender, EventArgs e)
		{
			try
			{
				// LogoutUser returns at its first await, so this call does not wait for the logout
				// to finish.
				LogoutUser();
			}
			catch
			{
			}
		}

		private async void signTypePickerSelectedIndexChanged(object sender, EventArgs e)
		{
			// Ignores selections that are not SignTypeViewModel items.
			if (!(SignTypePicker.SelectedItem is SignTypeViewModel signType))
				return;

			// Each case removes every cell group, its own included, and then adds its own groups
			// at the end of the section. This keeps a cell from being added twice. Eds and
			// HardwareKey both add back the certification center cell. UseHardwareKey is true only
			// for HardwareKey.
			switch (signType.SignType)
			{
				case SignType.DepositSign:
					foreach (var viewcell in _edsCentersViewCells)
					{
						EdsTableSection.Remove(viewcell);
					}
					foreach (var viewcell in _edsViewCells)
					{
						EdsTableSection.Remove(viewcell);
					}
					foreach (var viewcell in _mobileIdViewCells)
					{
						EdsTableSection.Remove(viewcell);
					}
					foreach (var viewcell in _hardwarwKeysViewCells)
					{
						EdsTableSection.Remove(viewcell);
					}

					foreach (var viewcell in _depositSignViewCells)
					{
						EdsTableSection.Add(viewcell);
					}

					// During construction the constructor loads Deposit Sign keys itself, so they
					// are not loaded twice.
					if (!_firstAppearing)
						await fillDepositSignKeys();

					ViewModel.UseHardwareKey = false;
					break;

				case SignType.MobileID:
					foreach (var viewcell in _edsCentersViewCells)
					{
						EdsTableSection.Remove(viewcell);
					}
					foreach (var viewcell in _edsViewCells)
					{
						EdsTableSection.Remove(viewcell);
					}
					foreach (var viewcell in _depositSignViewCells)
					{
						EdsTableSection.Remove(viewcell);
					}
					foreach (var viewcell in _hardwarwKeysViewCells)
					{
						EdsTableSection.Remove(viewcell);
					}

					foreach (var viewcell in _mobileIdViewCells)
					{
						EdsTableSection.Add(viewcell);
					}

					ViewModel.UseHardwareKey = false;
					break;

				case SignType.Eds:
					foreach (var viewcell in _edsCentersViewCells)
					{
						EdsTableSection.Remove(viewcell);
					}
					foreach (var viewcell in _mobileIdViewCells)
					{
						EdsTableSection.Remove(viewcell);
					}
					foreach (var viewcell in _depositSignViewCells)
					{
						EdsTableSection.Remove(viewcell);
					}
					foreach (var viewcell in _hardwarwKeysViewCells)
					{
						EdsTableSection.Remove(viewcell);
					}

					foreach (var viewcell in _edsCentersViewCells)
					{
						EdsTableSection.Add(viewcell);
					}
					foreach (var viewcell in _edsViewCells)
					{
						EdsTableSection.Add(viewcell);
					}

					ViewModel.UseHardwareKey = false;
					break;

				case SignType.HardwareKey:
					foreach (var viewcell in _edsCentersViewCells)
					{
						EdsTableSection.Remove(viewcell);
					}
					foreach (var viewcell in _mobileIdViewCells)
					{
						EdsTableSection.Remove(viewcell);
					}
					foreach (var viewcell in _depositSignViewCells)
					{
						EdsTableSection.Remove(viewcell);
					}
					foreach (var viewcell in _edsViewCells)
					{
						EdsTableSection.Remove(viewcell);
					}

					foreach (var viewcell in _edsCentersViewCells)
					{
						EdsTableSection.Add(viewcell);
					}
					foreach (var viewcell in _hardwarwKeysViewCells)
					{
						EdsTableSection.Add(viewcell);
					}

					ViewModel.UseHardwareKey = true;

					// USB initialization happens only on Android, even though the hardware key
					// cells are shown on every platform.
					if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.Android)
					{ 
						Plugin.SimpleLogger.CrossSimpleLogger.Current.Info(String.Format("({0:dd.MM.yyyy HH:mm:ss:fff}) InitUsb() from signTypePickerSelectedIndexChanged", DateTime.Now));

						SignatureManager.InitUsb();
					}
					// The constructor already read the hardware keys for its initial sign type, so
					// this read happens only on later changes.
					if (!_firstAppearing)
					{
						Plugin.SimpleLogger.CrossSimpleLogger.Current.Info(String.Format("({0:dd.MM.yyyy HH:mm:ss:fff}) fillHardwareKey() from signTypePickerSelectedIndexChanged", DateTime.Now));

						fillHardwareKey(false);
					}
					break;
			}
		}

		private void depositSignKeyPickerSelectedIndexChanged(object sender, EventArgs e)
		{
			// Stores the chosen key's name, then re-measures the picker so its size follows the
			// new text.
			if (DepositSignKeyPicker.SelectedItem is KeyInfoViewModel keyInfoViewModel)
				ViewModel.DepositSignKeyName = keyInfoViewModel.KeyName;

			var picker = sender as Picker;
			if (picker != null)
				pickerInvalidateMeasure(picker);
		}

		/// <summary>
		/// Has three outcomes. With a token and a non-empty key list, the keys are shown.
		/// Otherwise, during construction, the page shows the login state without contacting the
		/// service. Otherwise an authentication request starts. A token whose key request fails or
		/// returns no keys also falls through to the later branches.
		/// </summary>
		private async Task fillDepositSignKeys()
		{
			if (!string.IsNullOrEmpty(Settings.DepositSignToken))
			{
				var res = await DepositSignHelper.GetKeys().ExecuteWithLoading(Common.CoreStandard.Properties.Resources.DepositSignKeysAreLoading);

				if (res.Success && res.KeysInfo != null && res.KeysInfo.Any())
				{
					ViewModel.IsDepositSignLoginButton = false;
					ViewModel.DepositSignAccountButtonText = Common.CoreStandard.Properties.Resources.ChangeDepositSignAccount;

					fillDepositSignKeys(res.KeysInfo);
					_firstAppearing = false;

					return;
				}
			}

			if (_firstAppearing)
			{
				ViewModel.DepositSignKeyName = string.Empty;
				ViewModel.DepositSignKeys.Clear();
				ViewModel.IsDepositSignLoginButton = true;
				ViewModel.DepositSignAccountButtonText = Common.CoreStandard.Properties.Resources.LoginDepositSignAccount;

				_firstAppearing = false;

				return;
			}

			await fillKeysFromDepositSignAuthRequest();
		}

		/// <summary>
		/// Only keys with at least one certificate entry are listed, and the first entry describes
		/// each key. The stored key name is selected again if it is still present. Otherwise the
		/// first key is selected and its name stored, which is null when the list is empty.
		/// </summary>
		private void fillDepositSignKeys(List<KeyInfo> keyInfos)
		{
			ViewModel.DepositSignKeys.Clear();

			foreach (var keyInfo in keyInfos)
			{
				var certificationInformation = keyInfo.CertificatesInformation?.FirstOrDefault();
				if (certificationInformation == null)
					continue;

				var keyInfoViewModel = new KeyInfoViewModel
				{
					KeyName = keyInfo.KeyName,
					Organisation = certificationInformation.Org,
					SubjectTitle = certificationInformation.SubjectTitle,
					CertificationInformation = certificationInformation,
				};

				ViewModel.DepositSignKeys.Add(keyInfoViewModel);
			}

			var selectedKeyInfoViewModel = ViewModel.DepositSignKeys.FirstOrDefault(key => key.KeyName.CompareEx(ViewModel.DepositSignKeyName));
			if (selectedKeyInfoViewModel != null)
			{
				DepositSignKeyPicker.SelectedItem = selectedKeyInfoViewModel;
			}
			else
			{
				var firstKeyInfoViewModel = ViewModel.DepositSignKeys.FirstOrDefault();
				DepositSignKeyPicker.SelectedItem = firstKeyInfoViewModel;
				ViewModel.DepositSignKeyName = firstKeyInfoViewModel?.KeyName;
			}

			pickerInvalidateMeasure(DepositSignKeyPicker);
		}

		private async Task fillKeysFromDepositSignAuthRequest()
		{
			// The same loading dialog is passed to DepositSignAuth and hidden after it returns.
			var loading = UserDialogs.Instance.Loading(Common.CoreStandard.Properties.Resources.DepositSignAccountEntering);

			var result = await Helpers.SignHelper.DepositSignAuth(loading);

			loading.Hide();

			// A failed authentication and an empty key list both reset to the login state, remove
			// the key cell and show a toast.
			if (!result.Success)
			{
				ViewModel.DepositSignKeyName = string.Empty;
				ViewModel.DepositSignKeys.Clear();
				ViewModel.IsDepositSignLoginButton = true;
				ViewModel.DepositSignAccountButtonText = Common.CoreStandard.Properties.Resources.LoginDepositSignAccount;

				EdsTableSection.Remove(DepositSignKeyViewCell);

				UserDialogs.Instance.Toast(result.ErrorMessage);

				return;
			}

			if (result.KeysInfo == null || !result.KeysInfo.Any())
			{
				ViewModel.DepositSignKeyName = string.Empty;
				ViewModel.DepositSignKeys.Clear();
				ViewModel.IsDepositSignLoginButton = true;
				ViewModel.DepositSignAccountButtonText = Common.CoreStandard.Properties.Resources.LoginDepositSignAccount;

				EdsTableSection.Remove(DepositSignKeyViewCell);
				
				UserDialogs.Instance.Toast(Common.CoreStandard.Properties.Resources.DepositSignFailedGetKeys);

				return;
			}

			ViewModel.IsDepositSignLoginButton = false;
			ViewModel.DepositSignAccountButtonText = Common.CoreStandard.Properties.Resources.ChangeDepositSignAccount;

			// Cells added to a section go to its end. Removing and re-adding the account cell
			// keeps the key cell placed above it.
			if (!EdsTableSection.Contains(DepositSignKeyViewCell))
			{
				EdsTableSection.Remove(DepositSignChangeAccountViewCell);
				EdsTableSection.Add(DepositSignKeyViewCell);
				EdsTableSection.Add(DepositSignChangeAccountViewCell);
			}

			fillDepositSignKeys(result.KeysInfo);
		}

		private async void depositSignChangeAccountViewCellTapped(object sender, EventArgs e)
		{
			// Confirmation is asked only when an account is logged in with keys. In the login
			// state the tap goes straight to authentication. The token is cleared either way, so
			// DepositSignAuth starts a new sign-in.
			if (!string.IsNullOrEmpty(Settings.DepositSignToken) && !ViewModel.IsDepositSignLoginButton)
			{
				var answer = await DisplayAlert(Common.CoreStandard.Properties.Resources.DepositSignAccountExit, Common.CoreStandard.Properties.Resources.DepositSignAccountExitSure, Common.CoreStandard.Properties.Resources.Exit, Common.CoreStandard.Properties.Resources.Cancel);
				if (!answer)
					return;
			}

			Settings.DepositSignToken = string.Empty;

			await fillKeysFromDepositSignAuthRequest();
		}


		/// <summary>
		/// InvalidateMeasure method from https://github.com/xamarin/Xamarin.Forms/issues/5472
		/// </summary>
		/// <param name="picker"></param>
		private void pickerInvalidateMeasure(Picker picker)
		{
			// Looks up a method named InvalidateMeasure among the methods VisualElement declares
			// and invokes it on the picker with no arguments. If no such method is found, nothing
			// happens.
			var methods = typeof(VisualElement).GetTypeInfo().DeclaredMethods;
			var invalidateMethod = methods.FirstOrDefault(x => x.Name == "InvalidateMeasure");
			if (invalidateMethod != null)
				invalidateMethod.Invoke(picker, null);
		}

		private void ChooseHardwareKeyViewCell_Tapped(object sender, EventArgs e)
		{
			Plugin.SimpleLogger.CrossSimpleLogger.Current.Info(String.Format("({0:dd.MM.yyyy HH:mm:ss:fff}) fillHardwareKey() from ChooseHardwareKeyViewCell_Tapped", DateTime.Now));

			// Re-reads the connected hardware keys with a loading dialog on each tap.
			fillHardwareKey(false);
		}
	}

    /// <summary>
    /// Closes BaseContentPage over SettingsViewModel, giving SettingsPage a base class without a
    /// type argument.
    /// </summary>
    public class SettingsPageXaml : BaseContentPage<SettingsViewModel>
    {
        public SettingsPageXaml()
        {
        }

    }
}
