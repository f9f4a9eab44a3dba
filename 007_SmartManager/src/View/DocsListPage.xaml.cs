/*
 * Drives the task list screen: loading and refreshing documents, search, the assistant filter,
 * opening a task, bulk actions in multi-select mode and an optional kanban card view. The
 * constructor builds the toolbar and subscribes to app-wide MessagingCenter messages that trigger
 * refreshes, folder changes, taps, checks and long presses. Opening a task depends on the device
 * idiom: on a phone an edit page is pushed, and otherwise a TaskSelectedAction message is
 * broadcast. Each bulk action works through the checked documents one at a time. For each one it
 * fills an EditTaskViewModel, loads its details, may wait on a modal comment or reason page, calls
 * the server action and shows any error log, then refreshes the list. The kanban view is built on
 * first use, and dropping a card sends the status of the target column to the repository.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using SmartManager.ViewModel;
using SmartManager.Repository;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Common.CoreStandard.Tools;
using SmartManager.Tools;
using SmartManager.Controls;
using TabView = Syncfusion.XForms.TabView.SfTabView;
using TabItemExt = Syncfusion.XForms.TabView.SfTabItem;
using SmartManager.Helpers;
using SmartManager.Model;
using Acr.UserDialogs;
using SmartManager.Model.Result;
using Common.CoreStandard;
using Syncfusion.SfKanban.XForms;
using System.Reflection;
using Xamarin.Essentials;
using Task = System.Threading.Tasks.Task;

namespace SmartManager.View
{
	public partial class DocsListPage : DocsListPageXaml
	{
		/// <summary>
		/// Created only on the first switch to card view on a non-tablet device and removed again
		/// by DismissKanban. The three columns are kept so that completeTask can tell the drop
		/// target by reference.
		/// </summary>
		SfKanban _kanban;
		KanbanColumn _planColumn;
		KanbanColumn _workColumn;
		KanbanColumn _doneColumn;
		/// <summary>
		/// Documents_CollectionChanged removes the view toggle while the list holds more than this
		/// many documents. For example, 301 documents hide it and 300 show it.
		/// </summary>
		const int KanbanMaxCount = 300;

		ToolbarItem filterToolbarItem;
		ToolbarItem _multiChoiceCancelButton;
		ToolbarItem _moveBackButton;
		ToolbarItem _moveForwardButton;
		ToolbarItem _backToWorkButton;
		ToolbarItem _approveButton;
		/// <summary>
		/// Points to the most recently built page so that the next constructor can detach that
		/// instance's App event handlers. Without this, an old page would keep reacting to
		/// PropertiesLoaded and AuthenticationCompleted.
		/// </summary>
		static DocsListPage _current;

		/// <summary>
		/// Holds the folder title that is put back when multi-select ends, because
		/// onTaskCheckAction replaces the title with the checked count.
		/// </summary>
		public string TasksTitle;

		public override bool BuiltInSearchBar => true;

		public override bool HidesSearchBarWhenScrolling => true;
		
		public DocsListPage ()
		{
			InitializeComponent ();

			var app = (App)ApplicationBase.Current;
			// Only the previous instance's handlers are removed here. This instance attaches
			// AuthenticationCompleted near the end of the constructor.
			if (_current != null)
			{
				app.PropertiesLoaded -= _current.propertiesLoaded;
				app.AuthenticationCompleted -= _current.onAuthenticationCompleted;
			}
			_current = this;
			app.PropertiesLoaded += propertiesLoaded;

			Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);
			addSearchBar();

			#region Kanban Settings
			// Makes the kanban control look up its resource strings in this assembly's resource
			// table.
			KanbanResourceManager.Manager = new System.Resources.ResourceManager("SmartManager.Properties.Resources", GetType().GetTypeInfo().Assembly);
			#endregion

			var newTaskButton = new ToolbarItem
			{
				AutomationId = "NewTask",
				BindingContext = ViewModel, 
				Text = Properties.Resources.NewTask,
				IconImageSource = "sm_plus_toolbar.png",
				Order = ToolbarItemOrder.Primary,
			};
			newTaskButton.Clicked += onAddTaskClicked;
			ToolbarItems.Add (newTaskButton);
			
			// May do nothing yet if the helper setting is not loaded. propertiesLoaded calls it
			// again later, and the null check on filterToolbarItem keeps the button from being
			// inserted twice.
			setFilter ();

			TasksTitle = ViewModel.Title;

			// Every subscription is first removed under the same subscriber key and message, so a
			// newly built page replaces the handler instead of adding a second one.
			MessagingCenter.Unsubscribe<ApplicationBase, MenuItemViewModel>(Settings.MessagingSubscriber, "FolderClickedAction");
			MessagingCenter.Subscribe<ApplicationBase, MenuItemViewModel>(Settings.MessagingSubscriber, "FolderClickedAction", async(page, folder) =>
			{
				// The folder name also becomes TasksTitle, so leaving multi-select restores the
				// folder's name and not the original title.
				ViewModel.Title = folder.Name;
				TasksTitle = ViewModel.Title;
				await RefreshDocuments ();
			});
			MessagingCenter.Unsubscribe<ApplicationBase>(Settings.MessagingSubscriber, "RefreshDocumentsListAction");
			MessagingCenter.Subscribe<ApplicationBase>(Settings.MessagingSubscriber, "RefreshDocumentsListAction", async(page) =>
			{
				await RefreshDocuments ();
				// Outside phones, selecting a task only broadcasts TaskSelectedAction, so after a
				// refresh the first task is sent explicitly. An empty list sends null.
				if (Device.Idiom != TargetIdiom.Phone)
					selectFirstTask();
			});
			MessagingCenter.Unsubscribe<ApplicationBase>(Settings.MessagingSubscriber, "CancelDocumentsLoadAction");
			MessagingCenter.Subscribe<ApplicationBase>(Settings.MessagingSubscriber, "CancelDocumentsLoadAction", app2 =>
			{
				// IsBusy always ends false. Passing through true first makes the final assignment
				// a real change, whatever the value was before.
				ViewModel.IsBusy = true;
				ViewModel.IsBusy = false;
			});
			MessagingCenter.Unsubscribe<ApplicationBase, bool> (Settings.MessagingSubscriber, "NetworkReachableChanged");
			MessagingCenter.Subscribe<ApplicationBase, bool> (Settings.MessagingSubscriber, "NetworkReachableChanged", (sender, isNetworkReachable) => {
				ViewModel.IsOffline = !isNetworkReachable;
			});
			MessagingCenter.Unsubscribe<ApplicationBase, DocumentViewModel> (Settings.MessagingSubscriber, "TaskTappedAction");
			MessagingCenter.Subscribe<ApplicationBase, DocumentViewModel> (Settings.MessagingSubscriber, "TaskTappedAction", (sender, documentVM) => {
				onTaskSelected(documentVM);
			});
			MessagingCenter.Unsubscribe<ApplicationBase, DocumentViewModel> (Settings.MessagingSubscriber, "TaskCheckAction");
			MessagingCenter.Subscribe<ApplicationBase, DocumentViewModel> (Settings.MessagingSubscriber, "TaskCheckAction", (sender, documentVM) => {
				onTaskCheckAction ();
			});
			MessagingCenter.Unsubscribe<ApplicationBase, DocumentViewModel> (Settings.MessagingSubscriber, "TaskLongPressingAction");
			MessagingCenter.Subscribe<ApplicationBase, DocumentViewModel> (Settings.MessagingSubscriber, "TaskLongPressingAction", (sender, documentVM) => {
				// A long press toggles multi-select mode. The pressed document is checked only if
				// the mode is now on and its ExternalSource is not "C", so a second long press
				// leaves the mode and unchecks it.
				onMultiChoiceClicked (documentVM);
				documentVM.IsChecked = (string.IsNullOrEmpty (documentVM.ExternalSource) || !Text.CompareEx (documentVM.ExternalSource, "C")) && ViewModel.ShowMultiChoiceButtons;
				// Recounts the checked documents: the title becomes the count, or multi-select is
				// cancelled when nothing is checked.
				onTaskCheckAction ();
			});

			app.AuthenticationCompleted += onAuthenticationCompleted;

			((ObservableCollection<DocumentViewModel>)ViewModel.Documents).CollectionChanged += Documents_CollectionChanged;

		}

		private void propertiesLoaded(object sender, EventArgs e)
		{
			setFilter();
		}

		private async void onAuthenticationCompleted(object sender, EventArgs args)
		{
			await RefreshDocuments ();
		}

		private void setFilter()
		{
			// The filter button is added only once the helper setting exists. Its label and icon
			// reflect the current HelperExec value, and "All" is shown while HelperExec is true.
			if (Common.CoreStandard.Helpers.Settings.Properties.ExistsHelper && filterToolbarItem == null)
			{
				var filter = DocumentFilter.GetInstance();
				filterToolbarItem = new ToolbarItem
				{
					Text = filter.HelperExec ? Properties.Resources.All : Properties.Resources.ProcessedByAssistant,
					Icon = filter.HelperExec ? "person.png" : "baseline_people_black.png",
					Order = ToolbarItemOrder.Primary,
				};
				filterToolbarItem.Clicked += onFilterClicked;
				ToolbarItems.Insert(0, filterToolbarItem);
			}
		}

		protected override void OnLoaded()
		{
			base.OnLoaded();
			// On iOS tablets in landscape, the navigation bar is switched off and straight back on
			// each time the page loads.
			if ((Device.RuntimePlatform == Device.iOS) && (Device.Idiom == TargetIdiom.Tablet) &&
				(Orientation == Common.CoreStandard.Interfaces.DeviceOrientation.Landscape))
			{
				NavigationPage.SetHasNavigationBar(this, false);
				NavigationPage.SetHasNavigationBar(this, true);
			}
		}

		void addSearchBar()
		{
			// Android, and iOS versions before 11, get a SearchBar placed in the list header.
			// Other iOS versions rely on the page's built-in search bar, and both routes feed the
			// same two handlers below.
			if (Device.RuntimePlatform == Device.Android ||
				(Device.RuntimePlatform == Device.iOS && DeviceInfo.Version < Version.Parse("11.0")))
			{
				SearchBar searchBar = new SearchBar()
				{
					HeightRequest = 40,
					WidthRequest = 1,
					HorizontalOptions = LayoutOptions.Fill,
					VerticalOptions = LayoutOptions.Center,
					Placeholder = Properties.Resources.SearchEllipsis,
					CancelButtonColor = (Color) ApplicationBase.Current.Resources["MainColor"]
				};
				searchBar.TextChanged += (sender, args) =>
				{
					onSearchTextChanged(sender, args.NewTextValue);
				};
				searchBar.SearchButtonPressed += (sender, args) =>
				{
					// Passes null for the text; onSearchDone ignores its string argument and
					// filters with ViewModel.SearchText.
					onSearchDone(sender, null);
				};
				StackLayout stack = new StackLayout() {Padding = new Thickness(0), BackgroundColor = Color.Transparent};
				stack.Children.Add(searchBar);
				GetTasksListView().Header = stack;
			}

			SearchBarButtonPressed += onSearchDone;
			SearchBarTextChanged += onSearchTextChanged;
		}

		private void Documents_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// Called on every change to the collection, so the toggle follows the count as
			// documents are added or removed.
			if (ViewModel.Documents.Count > KanbanMaxCount)
			{
				if (ToolbarItems.Contains(viewToolbarItem))
				{
					ToolbarItems.Remove(viewToolbarItem);
				}
			}
			else if (!ToolbarItems.Contains(viewToolbarItem))
			{
				ToolbarItems.Insert(0, viewToolbarItem);
			}
		}

		async void OnRefresh (object sender, EventArgs e)
		{
			// While context search is active, pull-to-refresh repeats the search instead of
			// reloading the folder.
			if (ViewModel.IsContextSearch)
			{
				await ViewModel.ContextSearch();
			}
			else
			{
			    await RefreshDocuments ();
			}
		}

		public async Task RefreshDocuments ()
		{
			await ViewModel.RefreshDocuments ();
		}

		public async void RefreshTasksWithSelect()
		{
			await RefreshDocuments ();
			if (Device.Idiom != TargetIdiom.Phone)
			{
				selectFirstTask();
			}
		}

		private void selectFirstTask()
		{
			// Sending null tells listeners that nothing is selected.
			if (ViewModel.FilteredDocuments != null && ViewModel.FilteredDocuments.Count > 0)
				onTaskSelected(ViewModel.FilteredDocuments[0]);
			else
				MessagingCenter.Send(ApplicationBase.Current, "TaskSelectedAction", (DocumentViewModel)null);
		}

		void onItemTapped (object sender, ItemTappedEventArgs e)
		{
			onTaskSelected(e.Item as DocumentViewModel);
		}

		async void onTaskSelected (DocumentViewModel documentInfo)
		{
			// Tapping the task that is already current does nothing. On a phone, IsCurrent is
			// cleared right after the push, so tapping the same row again reopens it.
			if (documentInfo == null || documentInfo.IsCurrent)
				return;

			var selected = ViewModel.FilteredDocuments.Where(t => t.IsCurrent);
			foreach (var docVM in selected)
			{
				docVM.IsCurrent = false;
			}
			documentInfo.IsCurrent = true;
			if (Device.Idiom == TargetIdiom.Phone)
			{
				// A task edit page is chosen when the document is neither generated nor has an
				// Arso value, or when its Status is "?". That page is ForceBPMTaskEditPage when
				// ExternalSource is "C" and EditTaskPage otherwise. Every other document opens the
				// attachment page. For example, a generated document with status "*" goes to
				// EditDocumentTaskAttachmentPage.
				var newPage =
					(!documentInfo.IsGenerate && string.IsNullOrEmpty(documentInfo.Arso)) || documentInfo.Status == "?"
						?
						(!string.IsNullOrEmpty(documentInfo.ExternalSource) && Text.CompareEx(documentInfo.ExternalSource, "C") ? (ContentPage)new ForceBPMTaskEditPage(documentInfo, false) : new EditTaskPage(documentInfo, false))
						:
						(ContentPage)new EditDocumentTaskAttachmentPage(documentInfo, false);
				if (newPage is SmartManager.View.Base.EditTaskPageBase taskPage)
				{
					// Changes and deletions made on the edit page are copied into the list model.
					// The list's UpdateView callback then runs 200 ms later, and is skipped when
					// it is null.
					taskPage.ViewModel.TaskChanged += async (obj, args) =>
					{
						ViewModel.UpdateTask((EditTaskViewModel) obj);
						await Task.Delay (200);
						GetTasksListView().UpdateView?.Invoke();
					};
					taskPage.ViewModel.TaskDeleted += async (o, args) =>
					{
						ViewModel.DeleteTask(args.Data);
						await Task.Delay (200);
						GetTasksListView().UpdateView?.Invoke();
					};
					taskPage.TaskExecuted += (sender, args) => 
					{
						RefreshTasksWithSelect();
					};
				}
				// The push is not awaited, and the document stops being current at once.
				Navigation.PushAsync(newPage);
				documentInfo.IsCurrent = false;
			}
			else
			{
				MessagingCenter.Send(ApplicationBase.Current, "TaskSelectedAction", documentInfo);
			}

			// Runs for every idiom. It lowers the unread total, updates the badge when a provider
			// is registered, asks for the folder counts to be refreshed, and marks every stored
			// TaskInfo row with this Id as read inside a Realm write transaction.
			if (documentInfo.IsNotRead)
			{
				documentInfo.IsNotRead = false;
				DocumentFilter.GetInstance().AllUnreadedCount--;
				DependencyService.Get<Common.CoreStandard.Interfaces.IBadgeProvider>()?.UpdateCount(DocumentFilter.GetInstance().AllUnreadedCount);
				MessagingCenter.Send(ApplicationBase.Current, "UpdateActiveFolderCountAction");
				var realm = RealmHelper.GetInstance ();
				realm.Write (() => {
					var list = realm.All<Model.TaskInfo> ().Where (t => t.Id == documentInfo.Id);
					foreach (var task in list)
					{
						task.IsRead = 1;
					}
				});
			}
		}

		async void onSearchTextChanged(object sender, string s)
		{
			// The text is stored first because both the context search and the local filter read
			// it from the view model.
			ViewModel.SearchText = s;
			if(ViewModel.IsContextSearch)
			{
				await ViewModel.ContextSearch();
			}
			else
			{
				await ViewModel.MakeFilteredDocuments();
			}
		}

		async void onSearchDone(object sender, string s)
		{
			if (ViewModel.IsContextSearch)
			{
			    await ViewModel.ContextSearch();
			}
			else
			{
			    await ViewModel.MakeFilteredDocuments();
			}
		}

		async void onContextSearchClicked(object sender, EventArgs e)
		{
			// The search runs before the flag is set, so it is awaited while IsContextSearch still
			// holds its earlier value.
			await ViewModel.ContextSearch();
			ViewModel.IsContextSearch = true;
		}

		public async void CloseContextSearch()
		{
			// Clearing the flag first sends later text changes and refreshes to the local filter.
			ViewModel.IsContextSearch = false;
			await ViewModel.MakeFilteredDocuments();
		}
		
		async void onFilterClicked(object sender, EventArgs e)
		{
			var filter = DocumentFilter.GetInstance();
			// Flips the assistant filter and relabels the button. It then reloads the documents
			// and asks the folder list to reload and refresh through two messages.
			filter.HelperExec = !filter.HelperExec;
			if (sender is ToolbarItem t)
			{
				t.Text = filter.HelperExec ? Properties.Resources.All : Properties.Resources.ProcessedByAssistant;
				t.Icon = filter.HelperExec ? "person.png" : "baseline_people_black.png";
			}
			
			await RefreshDocuments ();
			MessagingCenter.Send((object)Settings.MessagingSubscriber, "ReloadFoldersAction");
			MessagingCenter.Send((object)Settings.MessagingSubscriber, "RefreshFoldersAsyncAction");
		}

		async void onAddTaskClicked(object sender, EventArgs e)
		{
			// Adding a task needs the network; when offline, only an alert is shown.
			if (!ApplicationBase.IsNetworkReachable)
			{
				await DisplayAlert(Properties.Resources.OfflineMode, Properties.Resources.ToAddTaskYouNeedNetworkConnection, Properties.Resources.Ok);
				return;
			}
			
			var page = new AddTaskPage(new AddTaskViewModel());
			page.AddCancelButton();
			page.TaskAdded += async (o, args) =>
			{
				await RefreshDocuments();
			};
			// On Android tablets the modal goes onto the detail page of the MasterDetailPage. This
			// expects MainPage to be a NavigationPage whose current page is a MasterDetailPage,
			// and the casts throw otherwise.
			if (Device.RuntimePlatform == Device.Android && Device.Idiom != TargetIdiom.Phone)
			{
				await ((MasterDetailPage) ((NavigationPage) Application.Current.MainPage).CurrentPage).Detail.Navigation.PushModalAsync(page.WithinNavigationPage(false));
			}
			else
			{
				await Navigation.PushModalAsync(page.WithinNavigationPage(false));
			}
		}

		void onMultiChoiceClicked(DocumentViewModel task)
		{
			// A non-generated document whose ExternalSource is "C" never starts or ends
			// multi-select. needShow then picks the button set: generated tasks get move back and
			// forward, and others get back-to-work and approve.
			bool needShow = task.IsGenerate;
			if (!needShow)
				if (!string.IsNullOrEmpty(task.ExternalSource))
					if (Text.CompareEx (task.ExternalSource, "C"))
						return;
			
			var showMultiChoiceButton = !ViewModel.ShowMultiChoiceButtons;
			ViewModel.ShowMultiChoiceButtons = showMultiChoiceButton;
			foreach (var document in ViewModel.FilteredDocuments)
			{
				// Documents with ExternalSource "C" never get a selection box, even while the mode
				// is on.
				if (!string.IsNullOrEmpty(document.ExternalSource))
					if (Text.CompareEx (document.ExternalSource, "C"))
					{
						document.ShowMultiChoiceButton = false; 
						continue;
					}
				document.ShowMultiChoiceButton = showMultiChoiceButton;
			}

			// Each button is created once and reused on later toggles. Removals check Contains
			// first because only one of the two button sets is ever added.
			if (_moveBackButton == null)
			{
				_moveBackButton = new ToolbarItem
				{
					Text = Properties.Resources.PreviousButtonText,
					IconImageSource = "sm_move_back.png",
					Order = ToolbarItemOrder.Primary,
				};
				_moveBackButton.Clicked += onMoveBackClicked;
			}
			if (_moveForwardButton == null)
			{
				_moveForwardButton = new ToolbarItem
				{
					Text = Properties.Resources.NextButtonText,
					IconImageSource = "sm_move_forward.png",
					Order = ToolbarItemOrder.Primary,
				};
				_moveForwardButton.Clicked += onMoveForwardClicked;
			}
			if (_approveButton == null)
			{
				_approveButton = new ToolbarItem
				{
					Text = Properties.Resources.Perform,
					IconImageSource = "sm_done_toolbar.png", 
				};
				_approveButton.Clicked += onApproveClicked;
			}
			if (_backToWorkButton == null)
			{
				_backToWorkButton = new ToolbarItem
				{
					Text = Properties.Resources.ReturnToWork,
					IconImageSource = "sm_undo_toolbar.png",
				};
				_backToWorkButton.Clicked += onBackToWorkClicked;
			}
			if (_multiChoiceCancelButton == null)
			{
				_multiChoiceCancelButton = new ToolbarItem
				{
					Text = Properties.Resources.Cancel,
					Order = ToolbarItemOrder.Primary,
				};
				_multiChoiceCancelButton.Clicked += onMultiChoiceCancelClicked;
			}
			// The button set follows the document that started the mode. Each action still filters
			// the checked documents by their own IsGenerate and Status, so documents that do not
			// fit are skipped.
			if (showMultiChoiceButton)
			{
				if (needShow)
				{
					ToolbarItems.Add(_moveBackButton);
					ToolbarItems.Add(_moveForwardButton);
				}
				else
				{
					ToolbarItems.Add(_backToWorkButton);
					ToolbarItems.Add(_approveButton);
				}
				ToolbarItems.Add(_multiChoiceCancelButton);
			}
			else
			{
				if (ToolbarItems.Contains(_moveBackButton))
				{
					ToolbarItems.Remove(_moveBackButton);
				}
				if (ToolbarItems.Contains(_moveForwardButton))
				{
					ToolbarItems.Remove(_moveForwardButton);
				}
				if (ToolbarItems.Contains(_backToWorkButton))
				{
					ToolbarItems.Remove(_backToWorkButton);
				}
				if (ToolbarItems.Contains(_approveButton))
				{
					ToolbarItems.Remove(_approveButton);
				}
				if (ToolbarItems.Contains(_multiChoiceCancelButton))
				{
					ToolbarItems.Remove(_multiChoiceCancelButton);
				}
			}
		}

		private async void onMoveForwardClicked(object sender, EventArgs args)
		{
			// Only checked, generated documents are approved. A null comment means the prompt was
			// closed without a result, and only that document is skipped.
			var selectedDocuments = ViewModel.FilteredDocuments.Where(d => d.IsChecked).ToList();
			if (selectedDocuments == null || !selectedDocuments.Any())
				return;
			foreach (var document in selectedDocuments)
			{
				if(document != null && document.IsGenerate)
				{
					var editTaskViewModel = new EditTaskViewModel();
					editTaskViewModel.Fill(document);
					// A new loading dialog is created for each document. getComment hides it while
					// the prompt is open and shows it again afterwards.
					var loading = UserDialogs.Instance.Loading(Properties.Resources.DocumentApproving);
					await editTaskViewModel.LoadDetails();
					var comment = await getComment(editTaskViewModel, loading);
					if (comment == null)
						continue;
					var moveResult = await editTaskViewModel.ApproveDocument(loading, comment);
					loading.Hide();
					// Waits until any error page is closed, so failures are shown one document at
					// a time.
					await showErrorLog(moveResult, document);
				}
			}
			// Not awaited; the list reloads and, off the phone, the first task is selected.
			RefreshTasksWithSelect();
		}

		private async void onMoveBackClicked(object sender, EventArgs args)
		{
			var selectedDocuments = ViewModel.FilteredDocuments.Where(d => d.IsChecked).ToList();
			if (selectedDocuments == null || !selectedDocuments.Any())
				return;
			foreach (var document in selectedDocuments)
			{
				if(document != null && document.IsGenerate)
				{
					var editTaskViewModel = new EditTaskViewModel();
					editTaskViewModel.Fill(document);
					var loading = UserDialogs.Instance.Loading(Properties.Resources.DocumentRejecting);
					await editTaskViewModel.LoadDetails();
					// These locals are shared with the page callbacks below. Cancelling, adding a
					// reason or the page disappearing each clear reasonPageIsOpen.
					var reason = string.Empty;
					var reasonAdded = false;
					var reasonPageIsOpen = true;
					var requisites = string.IsNullOrEmpty(editTaskViewModel.Requisites) ? editTaskViewModel.ResolutionText : editTaskViewModel.Requisites;
					var reasonPage = new ReasonPage(Properties.Resources.EnterReasonForDocumentRejection + ". " + requisites, Properties.Resources.SpecifyReason);
					reasonPage.AddCancelButton(null, null, (sen, e) => { reasonPageIsOpen = false; });
					reasonPage.OnReasonAdded += (o, e) =>
					{
						reason = e.Reason.Convert();
						reasonAdded = true;
						reasonPageIsOpen = false;
					};
					reasonPage.OnDisappearingEvent = () =>
					{
						if (reasonPageIsOpen)
						{
							reasonPageIsOpen = false;
						}

						return null;
					};
					loading.Hide();
					await Navigation.PushModalAsync(reasonPage.WithinNavigationPage(false));
					// Polls every 500 ms until the reason page closes in any way, and only then
					// decides whether to reject.
					while (reasonPageIsOpen)
					{
						await Task.Delay (500);
					}
					// Rejection happens only when a reason was actually given; a cancel skips this
					// document.
					if (reasonAdded)
					{
						loading.Show();
						var moveResult = await editTaskViewModel.RejectDocument(reason);
						loading.Hide();
						await showErrorLog(moveResult, document);
					}
				}
			}
			RefreshTasksWithSelect();
		}

		void onMultiChoiceCancelClicked(object sender, EventArgs args)
		{
			// Leaves multi-select: the title comes back, the selection boxes are hidden and all
			// five action buttons are removed.
			ViewModel.ShowMultiChoiceButtons = false;
			ViewModel.Title = TasksTitle;
			foreach (var document in ViewModel.FilteredDocuments)
			{
				document.ShowMultiChoiceButton = false;
			}
			if (ToolbarItems.Contains(_moveBackButton))
			{
				ToolbarItems.Remove(_moveBackButton);
			}
			if (ToolbarItems.Contains(_moveForwardButton))
			{
				ToolbarItems.Remove(_moveForwardButton);
			}
			if (ToolbarItems.Contains(_backToWorkButton))
			{
				ToolbarItems.Remove(_backToWorkButton);
			}
			if (ToolbarItems.Contains(_approveButton))
			{
				ToolbarItems.Remove(_approveButton);
			}
			if (ToolbarItems.Contains(_multiChoiceCancelButton))
			{
				ToolbarItems.Remove(_multiChoiceCancelButton);
			}
		}

		private async void onBackToWorkClicked(object sender, EventArgs args)
		{
			var selectedDocuments = ViewModel.FilteredDocuments.Where(d => d.IsChecked).ToList();
			if (selectedDocuments == null || !selectedDocuments.Any())
				return;
			foreach (var document in selectedDocuments)
			{
				// Only non-generated tasks with Status "+" are handled here. That is the status
				// completeTask writes for the done column, and these tasks return to work without
				// a comment prompt.
				if(document != null && !document.IsGenerate && Text.CompareEx(document.Status, "+"))
				{
					var editTaskViewModel = new EditTaskViewModel();
					editTaskViewModel.Fill(document);
					var loading = UserDialogs.Instance.Loading(Properties.Resources.TaskExecuting);
					await editTaskViewModel.LoadDetails();
					var moveResult = await editTaskViewModel.TaskToWork();
					loading.Hide();
					await showErrorLog(moveResult, document);
				}
			}
			RefreshTasksWithSelect();
		}

		private async void onApproveClicked(object sender, EventArgs args)
		{
			var selectedDocuments = ViewModel.FilteredDocuments.Where(d => d.IsChecked).ToList();
			if (selectedDocuments == null || !selectedDocuments.Any())
				return;
			foreach (var document in selectedDocuments)
			{
				// Handles the non-generated tasks not in status "+", using the same comment and
				// approve path as onMoveForwardClicked.
				if(document != null && !document.IsGenerate && !Text.CompareEx(document.Status, "+"))
				{
					var editTaskViewModel = new EditTaskViewModel();
					editTaskViewModel.Fill(document);
					var loading = UserDialogs.Instance.Loading(Properties.Resources.TaskExecuting);
					await editTaskViewModel.LoadDetails();
					var comment = await getComment(editTaskViewModel, loading);
					if (comment == null)
						continue;
					var moveResult = await editTaskViewModel.ApproveDocument(loading, comment);
					loading.Hide();
					await showErrorLog(moveResult, document);
				}
			}
			RefreshTasksWithSelect();
		}

		void onTaskCheckAction ()
		{
			// For example, three checked documents set the title to "3", and zero ends
			// multi-select mode.
			var count = ViewModel.FilteredDocuments.Count(d => d.IsChecked);
			if (count == 0)
			{
				onMultiChoiceCancelClicked(null, new EventArgs());
				ViewModel.Title = TasksTitle;
			}
			else
			{
				ViewModel.Title = $"{count}";
			}
		}

		async Task showErrorLog (DocumentMoveResult moveResult, DocumentViewModel document)
		{
			// An error page is shown only for a failed move with a non-blank log. A failure with
			// an empty log shows nothing.
			if (!moveResult.Success && !string.IsNullOrWhiteSpace (moveResult.Log))
			{
				var messagePageIsOpen = true;
				// The page header uses Requisites, or ResolutionText when Requisites is empty.
				var requisites = string.IsNullOrEmpty(document.Requisites) ? document.ResolutionText : document.Requisites;
				var messagePage = new MessagePage(requisites, moveResult.Log);
				messagePage.AddCancelButton (null, null, (sen, e) => { messagePageIsOpen = false; });
				messagePage.OnDisappearingEvent = () =>
				{
					if (messagePageIsOpen)
					{
						messagePageIsOpen = false;
					}

					return null;
				};
				await Navigation.PushModalAsync(messagePage.WithinNavigationPage(false));
				// Blocks the calling bulk action, at 500 ms intervals, until the message page is
				// closed.
				while (messagePageIsOpen)
				{
					await Task.Delay (500);
				}
			}
		}

		async Task<string> getComment (EditTaskViewModel editTaskViewModel, IProgressDialog loading)
		{
			// Returns an empty string when no comment is needed, the entered text once it is
			// added, and null when the prompt is closed without one. Callers treat null as a
			// reason to skip the document.
			var comment = string.Empty;
			if (editTaskViewModel.NeedComment)
			{
				var reasonPageIsOpen = true;
				var requisites = string.IsNullOrEmpty(editTaskViewModel.Requisites) ? editTaskViewModel.ResolutionText : editTaskViewModel.Requisites;
				var reasonPage = new ReasonPage(Properties.Resources.Result + ". " + requisites, Properties.Resources.SpecifyResult);
				reasonPage.AddCancelButton(null, null, (sen, e) => { reasonPageIsOpen = false; });
				var commentAdded = false;
				reasonPage.OnReasonAdded += (o, e) =>
				{
					comment = e.Reason.Convert();
					commentAdded = true;
					reasonPageIsOpen = false;
				};
				reasonPage.OnDisappearingEvent = () =>
				{
					if (reasonPageIsOpen)
					{
						reasonPageIsOpen = false;
					}

					return null;
				};
				// The loading dialog is hidden while the prompt is open, and shown again only when
				// a comment was added.
				loading?.Hide();
				await Navigation.PushModalAsync(reasonPage.WithinNavigationPage(false));
				while (reasonPageIsOpen)
				{
					await Task.Delay (500);
				}
				if (!commentAdded)
					return null;

				loading?.Show();
			}

			return comment;
		}

		void onChangeViewClicked(object sender, EventArgs e)
		{
			// Tablets send the filtered list by message to be shown as a kanban elsewhere. Other
			// idioms toggle the local card view and its icon.
			if (Device.Idiom == TargetIdiom.Tablet)
			{
				MessagingCenter.Send(ApplicationBase.Current, "TasksKanbanViewAction", ViewModel.FilteredDocuments);
			}
			else
			{
				ViewModel.IsCardsView = !ViewModel.IsCardsView;
				viewToolbarItem.Icon = ViewModel.IsCardsView ? "sm_view_stream.png" : "sm_view_column.png";
				if (ViewModel.IsCardsView && _kanban == null)
				{
					_kanban = new SfKanban();
					_kanban.AutoGenerateColumns = false;
					// Each column holds one category equal to its title resource. Through
					// ColumnMappingPath, a card's Category value picks its column.
					_planColumn = new KanbanColumn()
					{
						Title = Properties.Resources.InPlan,
						Categories = new List<object>() {Properties.Resources.InPlan},
					};
					_kanban.Columns.Add(_planColumn);
					_workColumn = new KanbanColumn()
					{
						Title = Properties.Resources.InWork,
						Categories = new List<object>() {Properties.Resources.InWork},
					};
					_kanban.Columns.Add(_workColumn);
					_doneColumn = new KanbanColumn()
					{
						Title = Properties.Resources.DonePerformed,
						Categories = new List<object>() {Properties.Resources.DonePerformed},
					};
					_kanban.Columns.Add(_doneColumn);
					_kanban.DragEnd += SfKanban_OnDragEnd;
					_kanban.ItemTapped += Kanban_OnItemTapped;
					_kanban.BackgroundColor = Color.White;
					_kanban.ColumnMappingPath = "Category";
					_kanban.VerticalOptions = LayoutOptions.FillAndExpand;
					_kanban.CardTemplate = new TaskKanbanTemplateSelector();
					// The bindings resolve against the page's binding context, so the kanban shows
					// FilteredDocuments and is visible only while IsCardsView is true.
					_kanban.SetBinding(IsVisibleProperty, new Binding("IsCardsView"));
					_kanban.SetBinding(SfKanban.ItemsSourceProperty, new Binding("FilteredDocuments"));
					// Placed in column 0, row 1 of the platform's task grid.
					getTasksGrid().Children.Add(_kanban, 0, 1);
				}
			}
		}

		async void SfKanban_OnDragEnd(object sender, KanbanDragEndEventArgs e)
		{
			// The drop is rejected when offline, when there is no target column or category, or
			// when the task is generated. For a generated task a toast explains why.
			if (!ApplicationBase.IsNetworkReachable)
			{
				e.Cancel = true;
				await DisplayAlert(Properties.Resources.OfflineMode, Properties.Resources.ToMoveTaskYouNeedNetworkConnection, Properties.Resources.Ok);
				return;
			}
			if (e.TargetColumn == null || e.TargetCategory == null)
			{
				e.Cancel = true;
				return;
			}
			var kanbanData = e.Data as DocumentViewModel;
			if (kanbanData.IsGenerate)
			{
				e.Cancel = true;
				ApplicationBase.Current.ShowToast(Properties.Resources.YouCannotMoveAnAutogeneratedTask, ToastPosition.Bottom);
				return;
			}
			// Not awaited, so the drop finishes before the server answers.
			completeTask(kanbanData, e.TargetColumn);
		}
        
		async void completeTask(DocumentViewModel docVM, KanbanColumn targetColumn)
		{
			// Done maps to "+" and work to "*". Any other column, which means plan, sends an empty
			// status. For example, dragging from plan to work sends "*".
			var status = string.Empty;
			if (targetColumn == _doneColumn)
				status = "+";
			if (targetColumn == _workColumn)
				status = "*";
			var oldStatus = docVM.Status;
			var completeTaskResult = await DocumentRepository.CompleteTask(docVM.Id, status, "");
			// On failure a toast shows the server message, or a generic one when it is empty, and
			// after 500 ms the old status is restored.
			if (!completeTaskResult.Success)
			{
				var errorMessage = string.IsNullOrEmpty(completeTaskResult.ErrorMessage) ? Properties.Resources.CouldNotMoveTask : completeTaskResult.ErrorMessage;
				ApplicationBase.Current.ShowToast(errorMessage, ToastPosition.Bottom);
				await Task.Delay (500);
				docVM.Status = oldStatus;
				return;
			}
			docVM.Status = status;
		}

		void Kanban_OnItemTapped(object sender, KanbanTappedEventArgs e)
		{
			onTaskSelected(e.Data as DocumentViewModel);
		}

		public void DismissKanban()
		{
			// Resets the card view and its icon and removes the kanban from the grid. The columns
			// are cleared so the next toggle builds everything fresh.
			ViewModel.IsCardsView = false;
			viewToolbarItem.Icon = "sm_view_column.png";
			if (_kanban != null)
			{
				getTasksGrid().Children.Remove(_kanban);
				_kanban = null;
			}
			_planColumn = null;
			_workColumn = null;
			_doneColumn = null;
		}

		public TasksListView GetTasksListView()
		{
			// iOS uses the iOS controls, and every other platform uses the Android ones.
			return Device.RuntimePlatform == Device.iOS ? tasksListView_iOS : tasksListView_Android;
		}

		Grid getTasksGrid()
		{
			return Device.RuntimePlatform == Device.iOS ? tasksGrid_iOS : tasksGrid_Android;
		}
	}
}
