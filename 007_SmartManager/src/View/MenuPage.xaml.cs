/*
 * Builds and drives the app's side menu. It lists document folders, case and analytics folders,
 * internal shortcuts, and process items grouped from server process types, and turns a selected
 * entry into a detail page. MessagingCenter subscriptions and app events set up in init() keep
 * folder counts and the current folder in step with the rest of the app. Shared state lives in the
 * DocumentFilter, CaseFilter and AnalyticsFilter singletons and in both Settings classes, which
 * this page writes before it builds a page. New pages go through setMasterDetailPage: on Android
 * it replaces the detail with a new NavigationPage, and on other platforms it pushes onto this
 * page's navigation.
 */
using Common.CoreStandard;
using Common.CoreStandard.Factory;
using Common.CoreStandard.Helpers;
using Common.CoreStandard.Tools;
using Common.CoreStandard.Controls;
using Common.CoreStandard.ViewModel;
using Belralio.Factory;
using Belralio.View;
using Belralio.ViewModel;
using SmartManager.View.Base;
using SmartManager.Tools;
using SmartManager.ViewModel;
using Syncfusion.ListView.XForms;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using EUSignStandardCommon;
using Xamarin.Forms.Xaml;
using WmsStandard.Model;
using WmsStandard.Tools;
using WmsStandard.View;
using WmsStandard.ViewModel;

namespace SmartManager.View
{
	public partial class MenuPage : MenuPageXaml
	{
		#region -- Public events --
		/// <summary>
		/// One-shot handlers that run after loadInitData finishes. loadInitData clears the list
		/// before invoking, so each handler added here runs once, on the next completed load only.
		/// </summary>
		protected event EventHandler<EventArgs> InitDataLoaded;

		/// <summary>
		/// Raised after a folder selection with the DocsListPage that now shows the folder's
		/// documents; the case and analytics events below do the same for their pages.
		/// </summary>
		public event EventHandler<EventArg<DocsListPage>> OnFolderItemTapped;
		public event EventHandler<EventArg<CasesPage>> OnCasesItemTapped;
		public event EventHandler<EventArg<AnalyticsPage>> OnAnalyticsItemTapped;
		#endregion

		#region -- Private fields --

		/// <summary>
		/// Last folder or process item chosen from the menu; written on selection and when folders
		/// are refreshed.
		/// </summary>
		private MenuItemViewModel _currentItem;
		/// <summary>
		/// Set in OnAppearing and read in OnDisappearing to report how long the page was visible.
		/// </summary>
		private DateTime startTime;

		/// <summary>
		/// Cached only on Android phones in selectFolder, so MainPage_IsPresentedChanged can read
		/// IsPresented.
		/// </summary>
		private MainNavigationPage _mainPage;

		/// <summary>
		/// Process-item groups built by getMobilityItems; their items are then copied into
		/// ViewModel.MobilityItems.
		/// </summary>
		private readonly ObservableCollectionFast<HideableNamedGroup<MenuItemViewModel>> _menuItems = new ObservableCollectionFast<HideableNamedGroup<MenuItemViewModel>>();

		#region -- Belralio --
		/// <summary>
		/// Builds a new view model on each read. With no current channel code it returns an empty
		/// ProfileViewModel; otherwise the factory supplies one for the code, and it is given the
		/// current channel as its user model.
		/// </summary>
		internal ProfileViewModel _profileViewModel
		{
			get
			{
				var profileViewModelFactory = DependencyService.Get<IProfileViewModelFactory>();

				if (Belralio.Settings.CurrentChannelCode == null)
					return new ProfileViewModel();

				var profileViewModel = profileViewModelFactory.GetViewModel(Belralio.Settings.CurrentChannelCode);
				profileViewModel.SetUserModel(Belralio.Settings.CurrentChannel);
				return profileViewModel;
			}
		}
		#endregion

		#endregion

		/// <summary>
		/// Updated whenever a process item is tapped; until then it holds the page's creation time.
		/// </summary>
		public DateTime DateTimeTap { get; set; } = DateTime.Now;

		public MenuPage()
		{
			InitializeComponent();
			init();
		}

		/// <summary>
		/// Reloads folders each time the page shows. Android then opens the default folder here,
		/// while iOS does it once in init.
		/// </summary>
		protected override async void OnAppearing()
		{
			base.OnAppearing();
			startTime = DateTime.Now;
			await ViewModel.ReloadDocFolders();
			if (Device.RuntimePlatform == Device.Android)
			{
				if (Device.Idiom == TargetIdiom.Tablet)
				{
					// On Android tablets MainPage is a NavigationPage whose current page is the
					// master-detail page, the same path setMasterDetailPage uses.
					var masterDetailPage = (MasterDetailPage)((NavigationPage)Application.Current.MainPage).CurrentPage;
					// Only opens the default folder while the detail shows an EmptyPage, so coming
					// back to the menu does not replace a page the user already opened.
					if (!(masterDetailPage?.Detail?.Navigation?.NavigationStack.LastOrDefault() is EmptyPage))
						return;
				}
				setFolders();
			}
		}
		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			FirebaseTracker.SendEvent(GetType().Name, "Time", (DateTime.Now - startTime).ToString());
		}
		/// <summary>
		/// Opens the folder whose Code is empty, the "Active" entry. If the loaded folders lack it,
		/// a placeholder with that code and the Active resource name is used instead.
		/// </summary>
		private void setFolders()
        {
			var folder = ViewModel.InboxItems.FirstOrDefault(item => item.Code == string.Empty);
			if (folder == null)
			{
				folder = new MenuItemViewModel { Code = string.Empty, Name = Properties.Resources.Active };
			}
			selectFolder(folder);
		}
		private void init()
		{
			// Runs once from the constructor: sets the displayed user name, opens the default
			// folder on iOS and wires every subscription and event this page reacts to.
			ViewModel.UserName = Helpers.Settings.CurrentUser.Name;
			if (Device.RuntimePlatform == Device.iOS)
			{
				setFolders();
			}

			// Reloads folders and reselects the folder stored in DocumentFilter; see ResetFolders.
			MessagingCenter.Subscribe<ApplicationBase>(Helpers.Settings.MessagingSubscriber, "ReloadFoldersAction", (page) =>
				ResetFolders());

			// Reloads folders and restores CurrentFolder without opening a page. This is skipped
			// while the outbox view (FromMe) is active.
			MessagingCenter.Subscribe<ApplicationBase>(Helpers.Settings.MessagingSubscriber, "RefreshFoldersAsyncAction", async (page) =>
			{
				await ViewModel.ReloadDocFolders();

				if (Tools.DocumentFilter.GetInstance().InControl != Tools.DocumentFilter.ControlItem.FromMe)
				{
					try
					{
						// getFolderIndex returns 0 when the filter's code is not found. The catch
						// handles a throwing lookup, such as an empty list where index 0 is out of
						// range, by falling back to the empty-code folder or a new placeholder.
						int index = getFolderIndex(ViewModel.InboxItems, Tools.DocumentFilter.GetInstance().Folder);
						_currentItem = ViewModel.CurrentFolder = ViewModel.InboxItems[index];
					}
					catch
					{
						var folder = ViewModel.InboxItems.FirstOrDefault(item => item.Code == string.Empty);
						if (folder == null)
						{
							folder = new MenuItemViewModel { Code = string.Empty, Name = Properties.Resources.Active };
						}
						_currentItem = ViewModel.CurrentFolder = folder;
					}
				}
			});

			// Keeps counts consistent after an item leaves the current folder. For example,
			// current folder "X" at 5 and the active folder at 12 become 4 and 11. When the
			// current folder is itself the empty-code folder, only it is decremented.
			MessagingCenter.Subscribe<ApplicationBase>(Helpers.Settings.MessagingSubscriber, "UpdateActiveFolderCountAction", (appBase) =>
			{
				ViewModel.CurrentFolder.Count--;
				if (ViewModel.CurrentFolder.Code != string.Empty)
				{
					var active = ViewModel.InboxItems.FirstOrDefault(i => i.Code == string.Empty);

					if (active != null)
					{
						active.Count--;
					}
				}
			});

			// Decrements only the empty-code folder, for example 12 to 11. Nothing happens if it
			// is absent.
			MessagingCenter.Subscribe<ApplicationBase>(Helpers.Settings.MessagingSubscriber, "UpdateAllFolderCountAction", (appBase) =>
			{
				var active = ViewModel.InboxItems.FirstOrDefault(i => i.Code == string.Empty);

				if (active != null)
				{
					active.Count--;
				}
			});

			MessagingCenter.Subscribe<ApplicationBase>(Helpers.Settings.MessagingSubscriber, "CaseFoldersChangedAction", (appBase) =>
			{
				ViewModel.ResetFoldersFromCache();
			});

			App current = (App)ApplicationBase.Current;
			
			// Going online queues a folder reload without selection (isInit true) and then loads
			// the initial data; the reload runs only after that load completes.
			current.OnGoOnline += async (sender, args) =>
			{
				InitDataLoaded += (o, eventArgs) => ResetFolders(true);
				loadInitData();
			};

			// Same as going online, but after the data load it also processes any pending payload
			// on the application.
			current.AuthenticationCompleted += async (sender, args) =>
			{
				InitDataLoaded += (o, eventArgs) =>
				{
					ResetFolders(true);
					ApplicationBase.Current.ProcessPendingPayload();
				};
				loadInitData();
			};

			// Another part of the app can ask to refresh the displayed name and photo.
			MessagingCenter.Subscribe<ApplicationBase>(Helpers.Settings.MessagingSubscriber, "UpdateAuthenticatedUser", (page) => updateAccount());

			// Opens a process's items. When exactly one item property has no parent type, its
			// items page opens directly, with the key used as both Id and Name. With zero, several
			// or no properties at all, the general BaseItemsPage opens instead.
			MessagingCenter.Subscribe<ProcessViewModel>(Helpers.Settings.MessagingSubscriber, WmsStandard.Tools.Messages.OpenProcess, (processViewModel) =>
			{
				Page page;
				
				var rootItemProperties =
					processViewModel.ProcessItemProperties?.Where(itemProperties =>
						string.IsNullOrWhiteSpace(itemProperties.Value.ParentItemType)).ToList();

				if (rootItemProperties?.Count == 1)
				{
					var item = rootItemProperties.FirstOrDefault();

					var processPositionType = new ProcessPositionType
					{
						Id = item.Key,
						Name = item.Key
					};

					var model = new ProcessPositionsTypeViewModel(processViewModel, processPositionType, item.Value, null)
					{
						CellarRuleList = item.Value.CellarRuleList
					};

					page = new ItemsPage(model);
				}
				else
					page = new BaseItemsPage(processViewModel);

				// Only phones navigate here. Android pushes on the master-detail page's detail
				// stack, on the main thread; other platforms push on this page.
				if (Device.Idiom == TargetIdiom.Phone)
				{
					if (Device.RuntimePlatform == Device.Android)
					{
						Device.BeginInvokeOnMainThread(() =>
						{
							((MasterDetailPage) Application.Current.MainPage).Detail.Navigation.SmartPush(page);
						});
					}
					else
					{
						Navigation.SmartPush(page);
					}
				}
			});

			MessagingCenter.Subscribe<ProcessViewModel>(Helpers.Settings.MessagingSubscriber, WmsStandard.Tools.Messages.EditProcess, (processViewModel) =>
			{
				// Read-only processes may only edit the current position; others open in standard
				// edit mode.
				processViewModel.EditMode = processViewModel.IsReadOnly ?
					WmsStandard.Helpers.Settings.EditMode.CurrentPositionOnly :
					WmsStandard.Helpers.Settings.EditMode.Standart;

				var page = new WmsStandard.View.ProcessEditPage(processViewModel);

				if (Device.Idiom == TargetIdiom.Phone)
				{
					if (Device.RuntimePlatform == Device.Android)
					{
						Device.BeginInvokeOnMainThread(() =>
						{
							((MasterDetailPage) Application.Current.MainPage).Detail.Navigation.SmartPush(page);
						});
					}
					else
					{
						Navigation.SmartPush(page);
					}
				}
			});
			
			// At startup, if the user is already signed in, properties are loaded and the network
			// is reachable, the initial data loads at once and pending payloads are processed once
			// it is done.
			if (Settings.IsAutenticated && Settings.IsPropertiesLoaded)
			{
				if (ApplicationBase.IsNetworkReachable)
				{
					InitDataLoaded += (o, eventArgs) =>
					{
						ApplicationBase.Current.ProcessPendingPayload();
					};
					loadInitData();
				}
			}

			// Installs the custom selection controller, which is given the list's selection
			// colour.
			menuList.SelectionController = new SelectionControllerExt(menuList, menuList.SelectionBackgroundColor);
			SignatureManager.Initialize();

			((App) ApplicationBase.Current).PushNotificationReceived += onPushNotificationReceived;
		}

		/// <summary>
		/// Opens a page for a tapped push notification, on phones only. TASKID opens a task editor;
		/// it opens the forced-BPM variant when EXTERNALSOURCE matches "C" under CompareEx. ARSO
		/// opens an attachment page built from the ARSO, KEYVALUE and KIDCOPY values. Any other
		/// payload, or none, is ignored.
		/// </summary>
		private void onPushNotificationReceived(object o, PushNotificationEventArgs pushNotificationEventArgs)
		{
			if (Device.Idiom != TargetIdiom.Phone)
				return;

			var message = pushNotificationEventArgs.Additional;

			if (message == null)
				return;

			EditTaskPageBase page = null;

			if (message.ContainsKey("TASKID"))
			{
				var isBPM = message.ContainsKey("EXTERNALSOURCE") 
						&& Convert.ToString(message["EXTERNALSOURCE"]).CompareEx("C");

				if (isBPM)
					page = new ForceBPMTaskEditPage(Convert.ToInt32(message["TASKID"]));
				else
					page = new EditTaskPage(Convert.ToInt32(message["TASKID"]));
			}
			else if (message.ContainsKey("ARSO"))
				page = new EditDocumentTaskAttachmentPage((string) message["ARSO"], (string) message["KEYVALUE"], (string) message["KIDCOPY"],false);

			if (page == null)
				return;

			setMasterDetailPage(page);
		}
		
		/// <summary>
		/// Properties and mobility items are awaited in order. Users and cases are started without
		/// waiting.
		/// </summary>
		private async void loadInitData()
		{
			await ViewModel.LoadProperties();
			await getMobilityItems();
			ViewModel.LoadUsers();
			ViewModel.LoadCases();

			// When the stored user id differs from the current user's, the current user is set as
			// the delegated user. If that returns false, the account display is refreshed instead.
			if (Settings.UserId != Helpers.Settings.CurrentUser.Id)
			{
				if (!await ViewModel.SetDelegatedUser(Helpers.Settings.CurrentUser))
				{
					updateAccount();
				}
			}

			// The handler list is taken and cleared before it is invoked, so handlers added during
			// invocation wait for the next load, and none runs twice.
			var initDataLoaded = InitDataLoaded;
			InitDataLoaded = null;
			initDataLoaded?.Invoke(null, EventArgs.Empty);
		}
		private void updateAccount()
		{
			ViewModel.UserName = Helpers.Settings.CurrentUser.Name;
			ViewModel.UpdateAuthenticatedPhoto();
		}
		/// <summary>
		/// Reloads folders and, unless isInit is set, reselects the folder that DocumentFilter
		/// points to. An empty or null folder list sends CancelDocumentsLoadAction and stops.
		/// </summary>
		private async Task ResetFolders(
			bool isInit = false)
		{
			await ViewModel.ReloadDocFolders();
			
			ObservableCollectionFast<MenuItemViewModel> folders = ViewModel.InboxItems;
			if (folders == null || folders.Count == 0)
			{
				MessagingCenter.Send(ApplicationBase.Current, "CancelDocumentsLoadAction");
				return;
			}

			DocumentFilter filter = DocumentFilter.GetInstance();

			int index = 0;

			if (!isInit)
			{
				// For example, with folder codes "", "A", "B" and filter code "B", the index is 2
				// and folder "B" is opened. An unknown code gives 0, the first folder.
				index = getFolderIndex(folders, filter.Folder);
				selectFolder(folders[index]);
			}
		}
		
		/// <summary>
		/// Linear scan for the first folder with the given code. It returns 0 both for a match at
		/// the start and for no match or an empty list.
		/// </summary>
		private int getFolderIndex(Collection<MenuItemViewModel> folders, string folderCode)
		{
			int i = 0;

			for (int n = 0; n < folders.Count; n++)
			{
				if (folders[n].Code == folderCode)
				{
					i = n;
					break;
				}
			}

			return i;
		}

		/// <summary>
		/// Makes the folder current in the view model, the filter and Helpers.Settings, and resets
		/// the filter to the user's own active documents. It then shows the folder's document list.
		/// Any exception in this method is caught and dropped.
		/// </summary>
		private async void selectFolder(MenuItemViewModel folder)
        {
			try
			{
				var filter = DocumentFilter.GetInstance();

				_currentItem = ViewModel.CurrentFolder = folder;

				filter.Folder = folder.Code;
				filter.InControl = Tools.DocumentFilter.ControlItem.My;
				filter.Status = Tools.DocumentFilter.StatusItem.Active;
				Helpers.Settings.CurrentFolder = folder.Code;

				#region -- Android phone fix backing page resource --
				if (Device.Idiom == TargetIdiom.Phone && Device.RuntimePlatform == Device.Android)
				{
					_mainPage = (MainNavigationPage)Application.Current.MainPage;
					// Unsubscribing first keeps repeated selections from attaching the handler
					// more than once.
					_mainPage.IsPresentedChanged -= MainPage_IsPresentedChanged;
					_mainPage.IsPresentedChanged += MainPage_IsPresentedChanged;

					// When a document list is already on top of the detail stack, it is retitled
					// and refreshed in place instead of being replaced, and the menu is closed.
					if (_mainPage?.Detail?.Navigation?.NavigationStack?.Last() is DocsListPage page)
					{
						page.ViewModel.Title = folder.Name;
						
						page.TasksTitle = folder.Name;
						
						if (Settings.IsAutenticated && Settings.IsPropertiesLoaded)
						{
							await page.RefreshDocuments();
						}

						((MasterDetailPage)Application.Current.MainPage).IsPresented = false;
						OnFolderItemTapped?.Invoke(this, new EventArg<DocsListPage>(page));
					}
					else if (_mainPage?.Detail?.Navigation?.NavigationStack?.FirstOrDefault() is DocsListPage)
					{

					}
					else
					{
						// No document list is in the detail stack, so a new one is created,
						// refreshed and made the detail.
						var tasksPage = new DocsListPage();

						tasksPage.ViewModel.Title = folder.Name;
						
						tasksPage.TasksTitle = folder.Name;
						
						await tasksPage.RefreshDocuments();
						setMasterDetailPage(tasksPage);
						OnFolderItemTapped?.Invoke(this, new EventArg<DocsListPage>(tasksPage));
					}
				}
				else
				{
					var tasksPage = new DocsListPage();

					tasksPage.ViewModel.Title = folder.Name;
					
					tasksPage.TasksTitle = folder.Name;
					
					// The refresh runs only once the user is signed in and properties are loaded;
					// otherwise the page is shown without data.
					if (Settings.IsAutenticated && Settings.IsPropertiesLoaded)
					{
						await tasksPage.RefreshDocuments();
					}

					// Android tablets replace the detail; other platforms push the list without
					// animation.
					if (Device.RuntimePlatform == Device.Android)
						setMasterDetailPage(tasksPage);
					else
						Navigation.PushAsync(tasksPage, false);

					OnFolderItemTapped?.Invoke(this, new EventArg<DocsListPage>(tasksPage));
				}
				#endregion
			}
			catch
			{
			}
		}
		/// <summary>
		/// Reloads folders whenever the menu slides open, so its counts are current.
		/// </summary>
		private async void MainPage_IsPresentedChanged(object sender, EventArgs e)
		{
			if (_mainPage.IsPresented)
			{
				await ViewModel.ReloadDocFolders();
			}
		}

		/// <summary>
		/// Phones open settings as a modal page, on this page for iOS and on the detail after
		/// closing the menu for Android. Tablets ask the app to open settings through
		/// OpenSettingsAction.
		/// </summary>
		private async void openSettings(object s, EventArgs eventArgs)
		{
			if (Device.Idiom == TargetIdiom.Phone)
			{
				var page = new SettingsPage().WithinNavigationPage();

				if (Device.RuntimePlatform == Device.iOS)
				{
					await Navigation.PushModalAsync(page);
				}
				else
				{
					var mainPage = (MainNavigationPage)Application.Current.MainPage;
					mainPage.IsPresented = false;
					mainPage.Detail.Navigation.PushModalAsync(page);
				}
			}
			else
			{
				MessagingCenter.Send(ApplicationBase.Current, "OpenSettingsAction");
			}
		}

		/// <summary>
		/// Loads process types from the server once and keeps them in
		/// WmsStandard.App.AvailableTypes. It then rebuilds the menu groups from them and fills
		/// ViewModel.MobilityItems.
		/// </summary>
		private async Task getMobilityItems()
        {
            if (WmsStandard.App.AvailableTypes == null)
			{
				var response = await WebRequestsService.GetProcessTypes();

				WebRequestsService.SetProcessesQuota(response.Types);

				WmsStandard.App.AvailableTypes = response.Types;
			}

			var availableTypes = WmsStandard.App.AvailableTypes ?? new List<ProcessType>();
			// List.Sort works in place, so the stored AvailableTypes list itself ends up ordered
			// by SortOrder.
			availableTypes.Sort((a, b) => a.ProcessProperties.SortOrder.CompareTo(b.ProcessProperties.SortOrder));

			var menuGroups = availableTypes
							.GroupBy(type => type.MenuGroup)
							.ToList();
			
			// Groups start collapsed only when there is more than one; a single group always stays
			// expanded.
			var visibleGroupsCount = menuGroups.Count;

			_menuItems.Clear();

			foreach (var menuGroup in menuGroups)
            {
				// Types without a menu group are shown under the resource title for processes.
				var menuGroupTitle = string.IsNullOrWhiteSpace(menuGroup.Key) ? WmsStandard.Resources.WmsResources.Processes : menuGroup.Key;

				var visualGroup = new HideableNamedGroup<MenuItemViewModel>(new List<MenuMobilityItemViewModel>()) 
				{ 
					Name = menuGroupTitle 
				};

				visualGroup.MinimizationChanged +=
					(sender, args) =>
					{
						if (args.IsMinimized)
						{
							WmsStandard.Helpers.Settings.MinimizedMenu.Remove(visualGroup.Name);
						}
						else
						{
							WmsStandard.Helpers.Settings.MinimizedMenu.Add(visualGroup.Name);
						}
						WmsStandard.Helpers.Settings.MinimizedMenu = WmsStandard.Helpers.Settings.MinimizedMenu;
					};

				var processesWithSameGroup = new Dictionary<int, List<ProcessType>>();
				var iconUrl = string.Empty;

				foreach (var availableType in menuGroup.OrderBy(process => process.ProcessProperties.SortOrder))
				{
					// Ungrouped types each get their own menu item, which opens a ProcessPage for
					// that type.
					if (string.IsNullOrWhiteSpace(availableType.MenuGroup))
					{
						var groupItem = new MenuMobilityItemViewModel
						{
							Name = availableType.Name,
							IconUrl = iconUrl,
							Type = availableType.Id,
							TappedCommand = (sender, args) =>
							{
								WmsStandard.Helpers.Settings.LastProcessName = availableType.Name;
								WmsStandard.Helpers.Settings.LastProcessType = availableType.Id;
								var processViewModel = new ProcessesViewModel(availableType.Name, availableType.Id)
								{
									ProcessProperties = availableType.ProcessProperties,
									ShowMultiChoiceButtons = availableType.ProcessProperties.AccessParams.DefaultMultiChoiceEnableState,
									ProcessItemProperties = availableType.ProcessItemProperties,
									OpenType = availableType.OpenType,
									CellarRuleList = availableType.CellarRuleList
								};
								var processPage = new ProcessPage(processViewModel);
								setMasterDetailPage(processPage);
								DateTimeTap = DateTime.Now;
							}
						};

						visualGroup.Add(groupItem);
					}
					else
					{
						// Grouped types are merged by SortOrder. Types sharing one value become a
						// single menu item.
						if (processesWithSameGroup.TryGetValue(availableType.ProcessProperties.SortOrder, out var menuItem))
						{
							menuItem.Add(availableType);
							processesWithSameGroup[availableType.ProcessProperties.SortOrder] = menuItem;
						}
						else
						{
							processesWithSameGroup.Add(availableType.ProcessProperties.SortOrder, new List<ProcessType> { availableType });
						}
					}
				}

				foreach (var processes in processesWithSameGroup)
				{
					var availableType = processes.Value.FirstOrDefault();

					if (availableType == null)
						continue;

					var oneProcess = processes.Value.Count == 1;

					string name;

					if (oneProcess)
					{
						name = availableType.Name;
					}
					else
					{
						// For types "A" and "B" with the same SortOrder, Aggregate gives "A\nB\n"
						// and Remove drops the last newline, giving the two-line name "A\nB".
						name = processes.Value.Aggregate(string.Empty, (current, gr) => current + gr.Name + "\n");
						name = name.Remove(name.Length - 1);
					}
					
					var groupItem = new MenuMobilityItemViewModel
					{
						Name = name,
						IconUrl = iconUrl,
						Type = availableType.Id,
						TappedCommand = (sender, args) =>
						{
							if (oneProcess)
							{
								WmsStandard.Helpers.Settings.LastProcessName = availableType.Name;
								WmsStandard.Helpers.Settings.LastProcessType = availableType.Id;

								var viewModel = new ProcessesViewModel(availableType.Name, availableType.Id)
								{
									ProcessProperties = availableType.ProcessProperties,
									ShowMultiChoiceButtons = availableType.ProcessProperties.AccessParams.DefaultMultiChoiceEnableState,
									ProcessItemProperties = availableType.ProcessItemProperties,
									OpenType = availableType.OpenType,
									CellarRuleList = availableType.CellarRuleList
								};

								var processPage = new ProcessPage(viewModel);
								setMasterDetailPage(processPage);
							}
							else
							{
								// For a merged item the stored process type is the shared
								// SortOrder as text, and the stored name is the group title; the
								// BaseProcessPage receives one view model per type.
								WmsStandard.Helpers.Settings.LastProcessType = processes.Value.FirstOrDefault()?.ProcessProperties.SortOrder.ToString();
								WmsStandard.Helpers.Settings.LastProcessName = menuGroupTitle;

								var viewModels = new List<ProcessesViewModel>();

								foreach (var process in processes.Value)
								{
									var model = new ProcessesViewModel(process.Name, process.Id)
									{
										ProcessProperties = process.ProcessProperties,
										ShowMultiChoiceButtons = process.ProcessProperties.AccessParams.DefaultMultiChoiceEnableState,
										ProcessItemProperties = process.ProcessItemProperties,
										OpenType = process.OpenType,
										CellarRuleList = process.CellarRuleList
									};

									viewModels.Add(model);
								}

								var baseProcessPage = new BaseProcessPage(viewModels);
								setMasterDetailPage(baseProcessPage);
							}
							DateTimeTap = DateTime.Now;
						}
					};

					visualGroup.Add(groupItem);
				}

				this._menuItems.Add(visualGroup);

				if (visibleGroupsCount > 1 && !WmsStandard.Helpers.Settings.MinimizedMenu.Contains(visualGroup.Name))
				{
					visualGroup.ChangeMinimized();
				}
			}

			// Groups are passed to AddRangeBottom as non-generic lists, in the order they were
			// built above.
			ViewModel.MobilityItems.Clear();

			foreach (var item in this._menuItems)
            {
				ViewModel.MobilityItems.AddRangeBottom((System.Collections.IList)item, false);
			}
		}

		private void navigationPage(ProcessPage processPage, BaseProcessPage baseProcessPage)
		{
			if (baseProcessPage == null)
            {
				setMasterDetailPage(processPage);
			}
			else
            {
				setMasterDetailPage(baseProcessPage);
			}
		}

		/// <summary>
		/// Only case and analytics folders can be swiped; swiping any other row is cancelled.
		/// </summary>
		private void onSwipeStarted(object sender, Syncfusion.ListView.XForms.SwipeStartedEventArgs e)
		{
			if (e.ItemData is MenuCaseItemViewModel ||
				e.ItemData is MenuAnalyticsItemViewModel)
				return;

			e.Cancel = true;
		}

		/// <summary>
		/// The tapped delete control's binding context decides whether a case folder or an
		/// analytics folder is deleted.
		/// </summary>
		private void onDeleteFolderTapped(object sender,EventArgs e)
		{
			var bindingContext = (sender as Grid)?.BindingContext;
			if (bindingContext is MenuCaseItemViewModel menuCaseItem)
			{
				ViewModel.DeleteCaseFolder(menuCaseItem);
			}
			if (bindingContext is MenuAnalyticsItemViewModel menuAnalyticsItem)
			{
				ViewModel.DeleteAnalyticsFolder(menuAnalyticsItem);
			}
		}

		/// <summary>
		/// The type checks are independent ifs, not else-ifs. An item matching an earlier type,
		/// such as a task or mobility item, also reaches the MenuItemViewModel branch, where its
		/// Tap runs and its Code is compared against the internal codes.
		/// </summary>
		private async void menuList_SelectionChanged(object sender, ItemSelectionChangedEventArgs e)
		{
			var documentFilter = DocumentFilter.GetInstance();
			var caseFilter = CaseFilter.GetInstance();
			var analyticsFilter = AnalyticsFilter.GetInstance();

			if (menuList.SelectedItem is MenuTaskItemViewModel taskItem)
			{
				selectFolder(taskItem);
			}
			if (menuList.SelectedItem is MenuCaseItemViewModel caseFolder)
			{
				// Case folders store their code in CaseFilter and Helpers.Settings before the page
				// loads. The analytics branch below does the same with its own filter.
				caseFilter.Folder = caseFolder.Code;
				Helpers.Settings.CurrentCaseFolder = caseFolder.Code;

				var casesPage = new CasesPage();
				casesPage.ViewModel.Title = caseFolder.Name;
				if (Settings.IsAutenticated && Settings.IsPropertiesLoaded)
				{
					await casesPage.RefreshCases();
				}
				
				setMasterDetailPage(casesPage);
				OnCasesItemTapped?.Invoke(this, new EventArg<CasesPage>(casesPage));
			}
			if (menuList.SelectedItem is MenuAnalyticsItemViewModel analyticsFolder)
			{
				analyticsFilter.Folder = analyticsFolder.Code;
				Helpers.Settings.CurrentAnalyticsFolder = analyticsFolder.Code;

				var analyticsPage = new AnalyticsPage();
				analyticsPage.ViewModel.Title = analyticsFolder.Name;
				if (Settings.IsAutenticated && Settings.IsPropertiesLoaded)
				{
					await analyticsPage.RefreshAnalytics();
				}

				setMasterDetailPage(analyticsPage);
				OnAnalyticsItemTapped?.Invoke(this, new EventArg<AnalyticsPage>(analyticsPage));
			}
			if (menuList.SelectedItem is MenuMobilityItemViewModel mobilityItem)
            {
				_currentItem = mobilityItem;

				mobilityItem.TappedCommand?.Invoke(sender, e);
			}
			if (menuList.SelectedItem is MenuItemViewModel menuItem)
			{
				menuItem.Tap?.Invoke(null, null);

				// The internal codes set DocumentFilter to a fixed view, for example all active,
				// done, sent by me or favorites, with no folder code. These pages are shown
				// without waiting for the refresh, except favorites, which waits.
				if (menuItem.Code == "INTERNAL_ALL_INBOX")
				{
					documentFilter.Folder = string.Empty;
					documentFilter.InControl = DocumentFilter.ControlItem.My;
					documentFilter.Status = DocumentFilter.StatusItem.Active;

					var tasksPage = new DocsListPage();

					tasksPage.ViewModel.Title = menuItem.Name;
					
					tasksPage.TasksTitle = menuItem.Name;
					
					tasksPage.RefreshDocuments();
					setMasterDetailPage(tasksPage);
					OnFolderItemTapped?.Invoke(this, new EventArg<DocsListPage>(tasksPage));
				}
				if (menuItem.Code == "INTERNAL_DONE")
				{
					documentFilter.Folder = string.Empty;
					documentFilter.InControl = DocumentFilter.ControlItem.My;
					documentFilter.Status = DocumentFilter.StatusItem.Done;

					var tasksPage = new DocsListPage();
					tasksPage.ViewModel.Title = menuItem.Name;
					tasksPage.TasksTitle = menuItem.Name;
					tasksPage.RefreshDocuments();
					setMasterDetailPage(tasksPage);
					OnFolderItemTapped?.Invoke(this, new EventArg<DocsListPage>(tasksPage));
				}
				if (menuItem.Code == "INTERNAL_OUTBOX")
				{
					documentFilter.Folder = string.Empty;
					documentFilter.InControl = DocumentFilter.ControlItem.FromMe;
					documentFilter.Status = DocumentFilter.StatusItem.Active;

					var tasksPage = new DocsListPage();
					tasksPage.ViewModel.Title = menuItem.Name;
					tasksPage.TasksTitle = menuItem.Name;
					tasksPage.RefreshDocuments();
					setMasterDetailPage(tasksPage);
					OnFolderItemTapped?.Invoke(this, new EventArg<DocsListPage>(tasksPage));
				}
				if (menuItem.Code == "INTERNAL_FAVORITES")
				{
					documentFilter.Folder = string.Empty;
					documentFilter.InControl = DocumentFilter.ControlItem.Favorites;
					documentFilter.Status = DocumentFilter.StatusItem.Active;

					var tasksPage = new DocsListPage();
					tasksPage.ViewModel.Title = menuItem.Name;
					
					tasksPage.TasksTitle = menuItem.Name;
					
					await tasksPage.RefreshDocuments();
					setMasterDetailPage(tasksPage);
					OnFolderItemTapped?.Invoke(this, new EventArg<DocsListPage>(tasksPage));
				}
				if (menuItem.Code == "INTERNAL_CASES")
				{
					// "0" is the folder code used for the full case list; analytics below uses the
					// same value.
					Helpers.Settings.CurrentCaseFolder = "0";
					caseFilter.Folder = "0";

					var casesPage = new CasesPage();
					casesPage.ViewModel.Title = Properties.Resources.Cases;
					setMasterDetailPage(casesPage);
					OnCasesItemTapped?.Invoke(this, new EventArg<CasesPage>(casesPage));
				}
				if (menuItem.Code == "INTERNAL_ANALYTICS")
				{
					Helpers.Settings.CurrentAnalyticsFolder = "0";
					analyticsFilter.Folder = "0";

					var analyticsPage = new AnalyticsPage();
					analyticsPage.ViewModel.Title = Properties.Resources.Analytics;
					setMasterDetailPage(analyticsPage);
					OnAnalyticsItemTapped?.Invoke(this, new EventArg<AnalyticsPage>(analyticsPage));
				}
				// The feed, chats and profile pages open as the detail on phones; on tablets the
				// app is asked through a message instead.
				if (menuItem.Code == "INTERNAL_FEED")
				{
					if (Device.Idiom == TargetIdiom.Phone)
					{
						var hubInfoPage = new HubFeedPage();
						setMasterDetailPage(hubInfoPage);
					}
					else
					{
						MessagingCenter.Send(ApplicationBase.Current, "OpenBelralioFeedPage");
					}
				}
				if (menuItem.Code == "INTERNAL_CHATS")
				{
					if(Device.Idiom == TargetIdiom.Phone)
					{
						var chatsPage = new ChatsPage();
						setMasterDetailPage(chatsPage);
					}
					else
					{
						MessagingCenter.Send(ApplicationBase.Current, "OpenBelralioChatsPage");
					}
				}
				if (menuItem.Code == "INTERNAL_PROFILE")
				{
					if (Device.Idiom == TargetIdiom.Phone)
					{
						var profilePage = new ProfilePage(_profileViewModel);
						setMasterDetailPage(profilePage);
					}
					else
					{
						MessagingCenter.Send(ApplicationBase.Current, "OpenBelralioProfilePage");
					}
				}
			}
			// Clearing the selection lets the same row be chosen again. If this raises the event
			// again, no branch matches.
			menuList.SelectedItem = null;
		}
		/// <summary>
		/// Runs the item's Tap callback on tap; the selection handler runs it as well.
		/// </summary>
		private void menuList_ItemTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
		{
			if (e.ItemData is MenuItemViewModel menuItem)
            {
				menuItem.Tap?.Invoke(null, null);
			}
		}
		/// <summary>
		/// On Android the detail is replaced on the main thread and the menu is closed. Phones hold
		/// the master-detail page directly as MainPage, while tablets hold it as the current page
		/// of a NavigationPage.
		/// </summary>
		private void setMasterDetailPage(Page page)
		{
			if (Device.RuntimePlatform == Device.Android)
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					if (Device.Idiom == TargetIdiom.Phone)
					{
						((MasterDetailPage)Application.Current.MainPage).Detail = new NavigationPage(page);
						((MasterDetailPage)Application.Current.MainPage).IsPresented = false;
					}
					else
					{
						((MasterDetailPage)((NavigationPage)Application.Current.MainPage).CurrentPage).Detail = new NavigationPage(page);
						((MasterDetailPage)((NavigationPage)Application.Current.MainPage).CurrentPage).IsPresented = false;

					}
				});
			}
			else
			{
				// Outside Android the page is pushed on this page's own navigation.
				Navigation.SmartPush(page);
			}
		}
	}
}
