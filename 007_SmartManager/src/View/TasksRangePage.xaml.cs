/*
 * Shows the view model's tasks as a list, using a different list view and grid on iOS than on
 * other platforms, plus a Kanban board that is built on first use. The constructor sets up search,
 * subscribes to messages and starts the first load. Taps from the list, the board or a
 * "TaskTappedAction" message all go through onTaskSelected. That method opens the right editor,
 * sends the editor's change and delete events back to the view model, and marks the task as read
 * both in memory and in Realm. Dragging a card asks DocumentRepository to change the task's status
 * and puts the old status back if the call fails.
 */
using System;
using System.Collections.Specialized;
using System.Reflection;
using System.Threading.Tasks;
using SmartManager.Model;
using SmartManager.Repository;
using SmartManager.ViewModel;
using Acr.UserDialogs;
using Common.CoreStandard;
using SmartManager.Helpers;
using SmartManager.Properties;
using SmartManager.Tools;
using Syncfusion.SfKanban.XForms;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using SmartManager.View.Base;
using SmartManager.Controls;
using Common.CoreStandard.Interfaces;
using System.Collections.Generic;
using System.Linq;
using Common.CoreStandard.Tools;

namespace SmartManager.View
{
	public partial class TasksRangePage : TasksRangePageXaml
	{
		SfKanban _kanban;
		KanbanColumn _planColumn;
		KanbanColumn _workColumn;
		KanbanColumn _doneColumn;
		/// <summary>
		/// Above this many tasks the view-switch toolbar item is removed in
		/// Documents_CollectionChanged, so the board toggle is offered only for lists of 300 or
		/// fewer.
		/// </summary>
		const int KanbanMaxCount = 300;
		
		public override bool BuiltInSearchBar => true;

		public override bool HidesSearchBarWhenScrolling => true;

		public TasksRangePage(TasksRangePageViewModel viewModel) : base(viewModel)
		{
			InitializeComponent();

			On<iOS>().SetUseSafeArea(true);

			addSearchBar();

			// Points the Kanban control's resource lookups at this assembly's
			// SmartManager.Properties.Resources.
			KanbanResourceManager.Manager =	new System.Resources.ResourceManager("SmartManager.Properties.Resources", GetType().GetTypeInfo().Assembly);

			// A constructor cannot await, so the first load is started without waiting for it to
			// finish.
			RefreshTasks();

			MessagingCenter.Subscribe<ApplicationBase>(Settings.MessagingSubscriber, "CancelDocumentsLoadAction",
				(app) =>
				{
					ViewModel.IsBusy = true;
					ViewModel.IsBusy = false;
				});

			MessagingCenter.Subscribe<ApplicationBase, bool>(Settings.MessagingSubscriber, "NetworkReachableChanged",
				(sender, isNetworkReachable) =>
				{
					ViewModel.IsOffline = !isNetworkReachable;
				});

			// A card's tap (DocumentViewModel.Tapped) opens the task here too, when the card is one of this page's.
			MessagingCenter.Subscribe<ApplicationBase, DocumentViewModel>(this, "TaskTappedAction", (sender, documentVM) =>
			{
				// Only tasks in the current filtered set are opened, so a tapped task hidden by
				// the search text is ignored.
				if (ViewModel.FilteredTasks.Contains(documentVM))
					onTaskSelected(documentVM);
			});

			// Toolbar visibility is recomputed only when Tasks changes, not here at construction.
			ViewModel.Tasks.CollectionChanged += Documents_CollectionChanged;
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();

			// While the page is shown, tasks reload after every later sign-in.
			App application = (App)ApplicationBase.Current;
			// Removing before adding keeps a single subscription even if OnAppearing runs twice
			// without OnDisappearing in between.
			application.AuthenticationCompleted -= onAuthenticationCompleted;
			application.AuthenticationCompleted += onAuthenticationCompleted;
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			((App)ApplicationBase.Current).AuthenticationCompleted -= onAuthenticationCompleted;
		}

		private async void onAuthenticationCompleted(object sender, EventArgs args)
		{
			await RefreshTasks();
		}

		protected override void OnLoaded()
		{
			base.OnLoaded();

			//this is a hack to fix the bug on ipad in landscape mode 
			if (Device.RuntimePlatform == Device.iOS && Device.Idiom == TargetIdiom.Tablet && Orientation == DeviceOrientation.Landscape)
			{
				Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);
				Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, true);
			}
		}

		private void addSearchBar()
		{
			// A header search bar is added only on Android and on iOS below 11.0. In every case
			// the base page's search events are wired to the same handlers below.
			if (Device.RuntimePlatform == Device.Android ||
			    Device.RuntimePlatform == Device.iOS && DeviceInfo.Version < Version.Parse("11.0"))
			{
				var searchBar = new Xamarin.Forms.SearchBar
				{
					HeightRequest = 40,
					WidthRequest = 1,
					HorizontalOptions = LayoutOptions.Fill,
					VerticalOptions = LayoutOptions.Center,
					Placeholder = Properties.Resources.SearchEllipsis,
					CancelButtonColor = (Color)ApplicationBase.Current.Resources["MainColor"]
				};

				searchBar.TextChanged += (sender, args) => { onSearchTextChanged(sender, args.NewTextValue); };
				// The string passed is null. onSearchDone does not use it, because TextChanged has
				// already stored SearchText.
				searchBar.SearchButtonPressed += (sender, args) => { onSearchDone(sender, null); };

				var header = new StackLayout
				{
					Padding = new Thickness(0),
					BackgroundColor = Color.Transparent,
				};

				header.Children.Add(searchBar);
				GetTasksListView().Header = header;
			}

			SearchBarButtonPressed += onSearchDone;
			SearchBarTextChanged += onSearchTextChanged;
		}

		void Documents_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			// For example, at 301 tasks the item is removed, and back at 300 it is reinserted as
			// the first item. The Contains checks stop it being added twice.
			if (ViewModel.Tasks.Count > KanbanMaxCount)
			{
				if (ToolbarItems.Contains(viewToolbarItem))
				{
					ToolbarItems.Remove(viewToolbarItem);
				}
			}
			else
			{
				if (!ToolbarItems.Contains(viewToolbarItem))
				{
					ToolbarItems.Insert(0, viewToolbarItem);
				}
			}
		}

		public async Task RefreshTasks()
		{
			await ViewModel.RefreshTasks();
		}

		/// <summary>
		/// An async void wrapper for use as an event handler. It only reloads and selects nothing.
		/// </summary>
		public async void RefreshTasksWithSelect()
		{
			await RefreshTasks();
		}

		void selectFirstTask()
		{
			// Opens the first filtered task. If there are none, it broadcasts "TaskSelectedAction"
			// with a null task.
			if (ViewModel.FilteredTasks != null && ViewModel.FilteredTasks.Count > 0)
			{
				onTaskSelected(ViewModel.FilteredTasks[0]);
			}
			else
			{
				MessagingCenter.Send<ApplicationBase, DocumentViewModel>(ApplicationBase.Current, "TaskSelectedAction", null);
			}
		}

		void onItemTapped(object sender, ItemTappedEventArgs e)
		{
			onTaskSelected(e.Item as DocumentViewModel);
		}

		void onTaskSelected(DocumentViewModel documentInfo)
		{
			// A null value, for example when the tapped item is not a DocumentViewModel, or an
			// already current task is ignored.
			if (documentInfo == null || documentInfo.IsCurrent)
				return;

			// Clears every other current flag so that at most one filtered task is marked current.
			var activeTasks = ViewModel.FilteredTasks.Where(t => t.IsCurrent);
			foreach (var task in activeTasks)
			{
				task.IsCurrent = false;
			}

			documentInfo.IsCurrent = true;

			Xamarin.Forms.Page page;

			// For example, IsGenerate false, Arso empty and Status "+" opens EditTaskPage.
			// IsGenerate true with Status "*" opens the attachment page. Status "?" always opens
			// EditTaskPage.
			if ((!documentInfo.IsGenerate && string.IsNullOrEmpty(documentInfo.Arso)) || documentInfo.Status == "?")
			{
				page = new EditTaskPage(documentInfo, false);
			}
			else
			{
				page = new EditDocumentTaskAttachmentPage(documentInfo, false);
			}

			if (page is EditTaskPageBase editTaskPage)
			{

				editTaskPage.ViewModel.TaskChanged += async (obj, args) =>
				{
					ViewModel.UpdateTask((EditTaskViewModel)obj);
					// The list is redrawn 200 ms after the view model update. If UpdateView is
					// null, nothing is redrawn.
					await Task.Delay(200);
					GetTasksListView().UpdateView?.Invoke();
				};

				editTaskPage.ViewModel.TaskDeleted += async (o, args) =>
				{
					ViewModel.DeleteTask(args.Data);
					await Task.Delay(200);
					GetTasksListView().UpdateView?.Invoke();
				};

				editTaskPage.TaskExecuted += (sender, args) =>
				{
					RefreshTasksWithSelect();
				};
			}

			// The push is not awaited, so IsCurrent is cleared as soon as navigation starts.
			Navigation.PushAsync(page);
			documentInfo.IsCurrent = false;

			if (documentInfo.IsNotRead)
			{
				documentInfo.IsNotRead = false;

				// The global unread count drops by one and the badge is updated if the platform
				// provides a badge service.
				DocumentFilter.GetInstance().AllUnreadedCount--;

				DependencyService.Get<IBadgeProvider>()?.UpdateCount(DocumentFilter.GetInstance().AllUnreadedCount);

				MessagingCenter.Send<ApplicationBase>(ApplicationBase.Current, "UpdateActiveFolderCountAction");

				var realm = RealmHelper.GetInstance();
				// Inside one Realm write, every stored TaskInfo with this Id is marked as read.
				realm.Write(() =>
				{
					var tasks = realm.All<TaskInfo>().Where(t => t.Id == documentInfo.Id);

					foreach (var item in tasks)
					{
						item.IsRead = 1;
					}
				});
			}
		}

		async void onSearchTextChanged(object sender, string s)
		{
			ViewModel.SearchText = s;

			// Rebuilds FilteredTasks from the SearchText just stored.
			await ViewModel.MakeFilteredTasks();
		}

		async void onSearchDone(object sender, string s)
		{
			await ViewModel.MakeFilteredTasks();
		}

		void onChangeViewClicked(object sender, EventArgs e)
		{
			// On tablets this page shows no board. The filtered tasks are sent with
			// "TasksKanbanViewAction" and nothing here changes.
			if (Device.Idiom == TargetIdiom.Tablet)
			{
				MessagingCenter.Send<ApplicationBase, ObservableCollectionFast<DocumentViewModel>>(ApplicationBase.Current, "TasksKanbanViewAction", ViewModel.FilteredTasks);
				return;
			}

			ViewModel.IsCardsView = !ViewModel.IsCardsView;
			viewToolbarItem.Icon = ViewModel.IsCardsView ? "sm_view_stream.png" : "sm_view_column.png";

			// The board is built only on the first switch to cards view. Later toggles just flip
			// IsCardsView, which the IsVisible binding follows.
			if (ViewModel.IsCardsView && _kanban == null)
			{
				_kanban = new SfKanban();
				_kanban.AutoGenerateColumns = false;

				// Each column holds one category equal to its title, and cards are placed by their
				// Category property through ColumnMappingPath.
				_planColumn = new KanbanColumn
				{
					Title = Properties.Resources.InPlan,
					Categories = new List<object>() { Properties.Resources.InPlan }
				};
				_kanban.Columns.Add(_planColumn);

				_workColumn = new KanbanColumn
				{
					Title = Properties.Resources.InWork,
					Categories = new List<object>() { Properties.Resources.InWork }
				};
				_kanban.Columns.Add(_workColumn);

				_doneColumn = new KanbanColumn
				{
					Title = Properties.Resources.DonePerformed,
					Categories = new List<object>() { Properties.Resources.DonePerformed }
				};
				_kanban.Columns.Add(_doneColumn);


				_kanban.DragEnd += SfKanban_OnDragEnd;
				_kanban.ItemTapped += Kanban_OnItemTapped;

				_kanban.BackgroundColor = Color.White;
				_kanban.ColumnMappingPath = "Category";
				_kanban.VerticalOptions = LayoutOptions.FillAndExpand;
				_kanban.CardTemplate = new TaskKanbanTemplateSelector();

				// Both bindings resolve against the page's binding context.
				_kanban.SetBinding(IsVisibleProperty, new Binding(nameof(ViewModel.IsCardsView)));
				_kanban.SetBinding(SfKanban.ItemsSourceProperty, new Binding("FilteredTasks"));

				// The board goes in column 0, row 1 of the grid for the current platform.
				getTasksGrid().Children.Add(_kanban, 0, 1);
			}
		}

		async void SfKanban_OnDragEnd(object sender, KanbanDragEndEventArgs e)
		{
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

			var docVM = e.Data as DocumentViewModel;
			if (docVM.IsGenerate)
			{
				e.Cancel = true;
				ApplicationBase.Current.ShowToast(Properties.Resources.YouCannotMoveAnAutogeneratedTask);
				return;
			}

			// Not awaited, and the drop is not cancelled, so the card stays in its new column
			// while the server call runs.
			completeTask(docVM, e.TargetColumn);
		}

		async void completeTask(DocumentViewModel docVM, KanbanColumn targetColumn)
		{
			// A drop on the done column sends "+", on the work column "*", and on the plan column
			// an empty status.
			var status = string.Empty;
			if (targetColumn == _doneColumn)
			{
				status = "+";
			}

			if (targetColumn == _workColumn)
			{
				status = "*";
			}

			var oldStatus = docVM.Status;

			// On failure the server's message is shown, or a fallback message if it is empty.
			// After 500 ms the old status is restored so the card returns to its column.
			var result = await DocumentRepository.CompleteTask(docVM.Id, status, "", null);
			if (!result.Success)
			{
				var message = string.IsNullOrEmpty(result.ErrorMessage) ? Properties.Resources.CouldNotMoveTask : result.ErrorMessage;
				ApplicationBase.Current.ShowToast(message);
				await Task.Delay(500);
				docVM.Status = oldStatus;
				return;
			}

			docVM.Status = status;
		}


		void Kanban_OnItemTapped(object sender, KanbanTappedEventArgs e)
		{
			onTaskSelected(e.Data as DocumentViewModel);
		}

		/// <summary>
		/// Removes the board and clears the column references so the next toggle rebuilds
		/// everything. Card mode and the icon are reset whether or not a board existed.
		/// </summary>
		public void DismissKanban()
		{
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
			// Returns the iOS control on iOS and the Android control on every other platform.
			return Device.RuntimePlatform == Device.iOS ? tasksListView_iOS : tasksListView_Android;
		}

		Grid getTasksGrid()
		{
			return Device.RuntimePlatform == Device.iOS ? tasksGrid_iOS : tasksGrid_Android;
		}
	}
}
