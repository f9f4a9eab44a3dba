/*
 * Runs the tablet's split layout, with the menu as master and a navigation page as detail. Menu
 * taps record which list page was opened last. Messages sent from ApplicationBase then open a
 * task, case, board, analytics or hub page through openPage, which clears the detail stack and
 * pushes the new page. When the last list is a DocsListPage or CasesPage, the opened page's change
 * events are wired back to that list. Every subscription made in the constructor must be removed
 * in UnsubscribeMessages with the same generic arguments.
 */
using System.Collections.Generic;
using Acr.UserDialogs;
using Common.CoreStandard;
using Common.CoreStandard.Tools;
using Common.CoreStandard.ViewModel;
using SmartManager.Repository;
using SmartManager.Tools;
using SmartManager.View.Base;
using SmartManager.ViewModel;
using Syncfusion.SfKanban.XForms;
using Xamarin.Forms;
using AppResources = SmartManager.Properties.Resources;

namespace SmartManager.View
{
	/// <summary>
	/// Tablet shell: the menu on the left; on the right the list the menu opened, with the task, case, chart or board
	/// chosen from it shown above the list. Belralio's pages opened from the menu navigate by Belralio's messages, as on the phone.
	/// </summary>
	public class TabletMainPage : Belralio.View.NavigationPageBase
	{
		/// <summary>
		/// The list page the menu opened last, set by the three menu tap events. It stays null
		/// until a list is opened, and openTask, openCase and openKanban read it.
		/// </summary>
		Page _listPage;

		public TabletMainPage()
		{
			NavigationPage.SetHasNavigationBar(this, false);
			// Split keeps the menu beside the detail instead of sliding over it.
			MasterBehavior = MasterBehavior.Split;

			var menu = new MenuPage();
			menu.OnFolderItemTapped += (s, e) => _listPage = e.Data;
			menu.OnCasesItemTapped += (s, e) => _listPage = e.Data;
			menu.OnAnalyticsItemTapped += (s, e) => _listPage = e.Data;
			Master = menu;
			// The placeholder is the detail's root, so openPage's pop-to-root returns here before
			// each push.
			Detail = new NavigationPage(new EmptyPage(AppResources.TaskDetailsNotSpecified));
			InitNavigationPage();
			// Settings open as this page's own handler below opens them.
			MessagingCenter.Unsubscribe<ApplicationBase>(this, "OpenSettingsAction");

			// The modal is pushed on the main thread, wrapped in its own navigation page.
			MessagingCenter.Subscribe<ApplicationBase>(this, "OpenSettingsAction", sender =>
				Device.BeginInvokeOnMainThread(async () => await Navigation.PushModalAsync(new SettingsPage().WithinNavigationPage())));
			MessagingCenter.Subscribe<ApplicationBase, DocumentViewModel>(this, "TaskSelectedAction", (sender, document) => openTask(document));
			MessagingCenter.Subscribe<ApplicationBase, ObservableCollectionFast<DocumentViewModel>>(this, "TasksKanbanViewAction", (sender, documents) => openKanban(documents));
			MessagingCenter.Subscribe<ApplicationBase, CaseViewModel>(this, "CaseClickedAction", (sender, caseVM) => openCase(caseVM));
			MessagingCenter.Subscribe<ApplicationBase, AnalyticsViewModel>(this, "AnalyticsClickedAction", (sender, analytics) =>
				openPage(new AnalyticsDetailsPage(new AnalyticsDetailsPageViewModel(analytics))));
			// These three replace Detail as a whole, so later openPage calls pop to the hub page,
			// not to the placeholder.
			MessagingCenter.Subscribe<ApplicationBase>(this, "OpenBelralioFeedPage", sender => Detail = new NavigationPage(new Belralio.View.HubFeedPage()));
			MessagingCenter.Subscribe<ApplicationBase>(this, "OpenBelralioChatsPage", sender => Detail = new NavigationPage(new Belralio.View.ChatsPage()));
			// The profile page shares the menu's profile view model rather than getting a new one.
			MessagingCenter.Subscribe<ApplicationBase>(this, "OpenBelralioProfilePage", sender => Detail = new NavigationPage(new Belralio.View.ProfilePage(menu._profileViewModel)));
		}

		public override void UnsubscribeMessages()
		{
			// MessagingCenter matches on sender type, argument type and message name, so each
			// Unsubscribe repeats the Subscribe's generic arguments.
			base.UnsubscribeMessages();
			MessagingCenter.Unsubscribe<ApplicationBase, DocumentViewModel>(this, "TaskSelectedAction");
			MessagingCenter.Unsubscribe<ApplicationBase, ObservableCollectionFast<DocumentViewModel>>(this, "TasksKanbanViewAction");
			MessagingCenter.Unsubscribe<ApplicationBase, CaseViewModel>(this, "CaseClickedAction");
			MessagingCenter.Unsubscribe<ApplicationBase, AnalyticsViewModel>(this, "AnalyticsClickedAction");
			foreach (var message in new[] { "OpenBelralioFeedPage", "OpenBelralioChatsPage", "OpenBelralioProfilePage" })
				MessagingCenter.Unsubscribe<ApplicationBase>(this, message);
			UnsubscribeFromMessages();
		}

		// The menu and the first page are this page's own.
		public override void SetMasterPage()
		{
		}

		public override void SetDetailPage()
		{
		}

		// The back key goes back on the page shown.
		protected override bool OnBackButtonPressed() => Detail.SendBackButtonPressed();

		/// <summary>
		/// Shows the page above the list, in place of the one shown before; a null page leaves the list alone.
		/// </summary>
		void openPage(Page page)
		{
			// Without a detail navigation there is nowhere to push, so the call does nothing.
			var navigation = Detail?.Navigation;
			if (navigation == null)
				return;

			IsPresented = false;
			Device.BeginInvokeOnMainThread(async () =>
			{
				// Popping without animation keeps at most one page above the root.
				await navigation.PopToRootAsync(false);
				if (page != null)
					await navigation.PushAsync(page, false);
			});
		}

		void openTask(DocumentViewModel document)
		{
			if (document == null)
			{
				openPage(null);
				return;
			}

			// A document that is not generated and has an empty Arso, or whose Status is "?", gets
			// a task page. That page is ForceBPMTaskEditPage when ExternalSource matches "C", else
			// EditTaskPage; all other documents get the attachment page. Example: IsGenerate
			// false, Arso "", ExternalSource null gives EditTaskPage.
			EditTaskPageBase page = (!document.IsGenerate && string.IsNullOrEmpty(document.Arso)) || document.Status == "?"
				? (!string.IsNullOrEmpty(document.ExternalSource) && Text.CompareEx(document.ExternalSource, "C") ? (EditTaskPageBase)new ForceBPMTaskEditPage(document) : new EditTaskPage(document))
				: new EditDocumentTaskAttachmentPage(document);

			// Only a DocsListPage receives the page's changes; other lists are not updated.
			if (_listPage is DocsListPage list)
			{
				page.ViewModel.TaskChanged += (o, e) => list.ViewModel.UpdateTask((EditTaskViewModel)o);
				page.ViewModel.TaskDeleted += (o, e) => list.ViewModel.DeleteTask(e.Data);
				page.TaskExecuted += (o, e) => list.RefreshTasksWithSelect();
			}
			openPage(page);
		}

		void openCase(CaseViewModel caseVM)
		{
			var page = new EditCasePage(caseVM);
			if (_listPage is CasesPage list)
				page.ViewModel.OnCaseChanged += (o, e) => list.ViewModel.UpdateCase((CaseViewModel)o);
			openPage(page);
		}

		/// <summary>
		/// The board of the list's tasks by status; a card dropped on another column completes the task with that column's
		/// status, as on the phone's board.
		/// </summary>
		void openKanban(ObservableCollectionFast<DocumentViewModel> documents)
		{
			// Cards go into columns by their Category string. With auto columns off, only the
			// three columns below exist.
			var kanban = new SfKanban
			{
				AutoGenerateColumns = false,
				ColumnMappingPath = "Category",
				CardTemplate = new TaskKanbanTemplateSelector(),
				BackgroundColor = Color.White,
				ItemsSource = documents
			};
			// Each column's title is also its only category, so a document whose Category matches
			// none of the three shows in no column.
			foreach (var category in new[] { AppResources.InPlan, AppResources.InWork, AppResources.DonePerformed })
				kanban.Columns.Add(new KanbanColumn { Title = category, Categories = new List<object> { category } });

			kanban.ItemTapped += (s, e) => openTask(e.Data as DocumentViewModel);
			kanban.DragEnd += (s, e) =>
			{
				// Cancelling stops the board from moving the card itself; only completeTask
				// changes the document.
				e.Cancel = true;
				// DonePerformed maps to "+", InWork to "*" and InPlan to an empty status. A drop
				// on the card's own column does nothing.
				if (e.Data is DocumentViewModel document && e.TargetCategory is string category && category != document.Category)
					completeTask(document, category == AppResources.DonePerformed ? "+" : category == AppResources.InWork ? "*" : string.Empty);
			};

			// The board takes the list page's title, which is null if no list was opened.
			openPage(new ContentPage { Title = _listPage?.Title, Content = kanban });
		}

		/// <summary>
		/// Runs detached, so the drag handler returns before the server answers.
		/// </summary>
		async void completeTask(DocumentViewModel document, string status)
		{
			if (!ApplicationBase.IsNetworkReachable)
			{
				await DisplayAlert(AppResources.OfflineMode, AppResources.ToMoveTaskYouNeedNetworkConnection, AppResources.Ok);
				return;
			}
			if (document.IsGenerate)
			{
				ApplicationBase.Current.ShowToast(AppResources.YouCannotMoveAnAutogeneratedTask, ToastPosition.Bottom);
				return;
			}

			var result = await DocumentRepository.CompleteTask(document.Id, status, "");
			// The status changes only on success. On failure, the server's message is shown, or a
			// generic one when it is empty.
			if (result.Success)
				document.Status = status;
			else
				ApplicationBase.Current.ShowToast(string.IsNullOrEmpty(result.ErrorMessage) ? AppResources.CouldNotMoveTask : result.ErrorMessage, ToastPosition.Bottom);
		}
	}
}
