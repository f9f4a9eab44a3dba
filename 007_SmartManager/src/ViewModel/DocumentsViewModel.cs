/*
 * Keeps a folder's task list for the view. The list is first built from tasks cached in the local
 * Realm folder, then replaced by a server load that also rewrites that folder. A text filter
 * derives FilteredDocuments from Documents. refreshDocuments drives the load: it cancels any
 * earlier run and holds a Refreshing or Busy flag until it ends. resetDocuments always chains into
 * MakeFilteredDocuments, so Documents and FilteredDocuments change together, while ContextSearch
 * fills FilteredDocuments straight from a server search. Deleting and updating a task edit both
 * the in-memory lists and the stored Realm copy.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Common.CoreStandard;
using Common.CoreStandard.Converters;
using Common.CoreStandard.Model;
using Common.CoreStandard.Tools;
using Common.CoreStandard.ViewModel;
using Newtonsoft.Json;
using Realms;
using SmartManager.Helpers;
using SmartManager.Model;
using SmartManager.Properties;
using SmartManager.Repository;
using SmartManager.Tools;
using Xamarin.Forms;

namespace SmartManager.ViewModel
{
	public class DocumentsViewModel : BaseViewModel
	{
		Realm _realm;

		private ObservableCollectionFast<DocumentViewModel> _documents;
		private ObservableCollectionFast<DocumentViewModel> _filteredDocuments;
		private bool _showMultiChoiceButtons;
		private bool _isCardsView;
		private bool _noItems;
		private string _searchText;
		private bool _isSearch;
		/// <summary>
		/// Static, so a context search started in one instance is seen by every DocumentsViewModel
		/// until the search text is cleared.
		/// </summary>
		private static bool _isContextSearch;
		private GridLength _menuButtonWidth = 0;
		/// <summary>
		/// Taken from network reachability once, at construction. While it is true, LoadDocuments
		/// returns null, which leaves the cached list on screen.
		/// </summary>
		private bool _isOffline = !ApplicationBase.IsNetworkReachable;

		public DocumentsViewModel()
		{
			// Shows cached tasks at once: the folder chosen by the shared DocumentFilter is looked
			// up, and its name becomes the title. resetDocuments is not awaited here, so the
			// filtered list fills in asynchronously.
			_realm = RealmHelper.GetInstance();
			Filter = DocumentFilter.GetInstance();
			Documents = new ObservableCollectionFast<DocumentViewModel>();
			FilteredDocuments = new ObservableCollectionFast<DocumentViewModel>();

			var dbFolder = _realm.Find<Folder>(Filter.Folder);
			if (dbFolder != null)
			{
				Title = dbFolder.Name;
				var vms = getViewModels(dbFolder.GetTasks());
				resetDocuments(vms);
			}
		}

		public DocumentFilter Filter { get; set; }
		/// <summary>
		/// Static and holds the last server result from LoadDocuments; replaceFolderTasks reads it.
		/// </summary>
		public static List<TaskInfo> TasksList { get; set; }

		public ObservableCollectionFast<DocumentViewModel> Documents { get => _documents; set => SetPropertyChanged(ref _documents, value); }
		public ObservableCollectionFast<DocumentViewModel> FilteredDocuments { get => _filteredDocuments; set => SetPropertyChanged(ref _filteredDocuments, value); }

		public bool ShowMultiChoiceButtons { get => _showMultiChoiceButtons; set => SetPropertyChanged(ref _showMultiChoiceButtons, value); }

		public bool IsCardsView { get => _isCardsView; set => SetPropertyChanged(ref _isCardsView, value); }
		
		public bool NoItems { get => _noItems; set => SetPropertyChanged(ref _noItems, value); }
		
		public GridLength MenuButtonWidth { get => _menuButtonWidth; set => SetPropertyChanged(ref _menuButtonWidth, value); }

		public string SearchText { 
			get => _searchText; 
			set 
			{
				SetPropertyChanged(ref _searchText, value);
				// Clearing the text ends a context search.
				if (string.IsNullOrEmpty(value))
					_isContextSearch = false;
				// Only a plain search sets IsSearch: non-empty text during a context search leaves
				// it false.
				IsSearch = !string.IsNullOrEmpty(value) && !IsContextSearch;
			} 
		}
		
		public bool IsSearch { get => _isSearch; set => SetPropertyChanged(ref _isSearch, value); }
		
		public bool IsContextSearch { 
			get => _isContextSearch; 
			set 
			{
				// Assigned directly, with no change notification for this property.
				_isContextSearch = value;
				IsSearch = !string.IsNullOrEmpty(SearchText) && !value;
			} 
		}

		public bool IsOffline { get => _isOffline; set => SetPropertyChanged(ref _isOffline, value); }

		#region Commands

		private Command _refreshDocumentsCommand;
		/// <summary>
		/// The command path marks the run as user-driven, so it shows the refreshing flag rather
		/// than the busy flag.
		/// </summary>
		public Command RefreshDocumentsCommand { get => _refreshDocumentsCommand ?? (_refreshDocumentsCommand = new Command(async () => await refreshDocuments(true))); }
		public async Task RefreshDocuments() => await refreshDocuments(false);

		private CancellationTokenSource _refreshDocsCancelSource;
		private Refreshing _refreshDocsRefreshing;
		private Busy _refreshDocsBusy;
		private IDisposable _refreshingFlag;

		/// <summary>
		/// A new call cancels the token of the run in flight and disposes its flag, so only the
		/// latest run reaches the final resetDocuments. The earlier run stops at its next
		/// ThrowIfCancellationRequested, and that exception is swallowed without touching the newer
		/// run's fields.
		/// </summary>
		async Task refreshDocuments(bool userRefreshed)
		{
			_refreshDocsCancelSource?.Cancel();
			_refreshingFlag?.Dispose();
			_refreshDocsCancelSource = new CancellationTokenSource();
			_refreshingFlag = userRefreshed ? new Refreshing(this) : (IDisposable)new Busy(this);
			var ct = _refreshDocsCancelSource.Token;
			try
			{
				ct.ThrowIfCancellationRequested();

				var dbFolder = _realm.Find<Folder>(Filter.Folder);
				if (dbFolder != null)
				{
					// Cached tasks are loaded only when nothing is shown yet, so a refresh over an
					// existing list keeps it until server data arrives.
					if (FilteredDocuments == null || FilteredDocuments.Count == 0)
					{
						var vmsLocal = getViewModels(dbFolder.GetTasks());
						await resetDocuments(vmsLocal);
					}
				}
				ct.ThrowIfCancellationRequested();

				// Null when offline; resetDocuments then returns early and the cached list stays.
				var docs = await LoadDocuments(ct);
				var vms = docs;

				ct.ThrowIfCancellationRequested();

				await resetDocuments(vms);

				_refreshDocsCancelSource?.Dispose();
				_refreshDocsCancelSource = null;
				_refreshingFlag?.Dispose();
				_refreshingFlag = null;
			}
			catch (OperationCanceledException) { }
			catch (Exception)
			{
				// A cancelled run's fields already belong to the newer run, so they are cleared
				// only when this run was not cancelled.
				if (!ct.IsCancellationRequested)
				{
					_refreshDocsCancelSource?.Dispose();
					_refreshDocsCancelSource = null;
					_refreshingFlag?.Dispose();
					_refreshingFlag = null;
				}
			}
		}

		public async Task ContextSearch()
		{
			// Skipped while a refresh is showing the refreshing flag.
			if (IsRefreshing) return;

			using (new Refreshing(this))
			{
				var docs = await SearchDocuments();
				var vms = docs;
				var tempList = new List<DocumentViewModel>(vms);

				// Results bypass Documents and filterDocuments, so the local text match and the
				// per-item multi-choice rule are not applied to them.
				FilteredDocuments.Reset(tempList);
				NoItems = FilteredDocuments.Count == 0;
				if (FilteredDocuments.Count == 0)
				{
					IsSearch = false;
				}
			}
		}
		#endregion

		protected async Task<IEnumerable<DocumentViewModel>> SearchDocuments()
		{
			var searchResult = await DocumentRepository.SearchDocuments(SearchText);
			foreach (var item in searchResult)
			{
				// Search rows may lack DOC_CAPTION and ISREAD. Filling them from NAME and with 1
				// lets them map into TaskInfo like a folder load, with a missing read state
				// counted as read.
				if (!item.ContainsKey("DOC_CAPTION"))
				{
					item.Add("DOC_CAPTION", item["NAME"]);
				}
				if (!item.ContainsKey("ISREAD"))
				{
					item.Add("ISREAD", 1);
				}
			}
			// Dictionaries become TaskInfo by a JSON round trip: dates are written in the
			// Microsoft format and read back by JsonDateTimeConverter.
			var json = JsonConvert.SerializeObject(searchResult, new JsonSerializerSettings() { DateFormatHandling = DateFormatHandling.MicrosoftDateFormat });
			var tasks = JsonConvert.DeserializeObject<List<TaskInfo>>(json, new JsonDateTimeConverter());

			if (tasks == null)
			{
				return new List<DocumentViewModel>();
			}

			var vms = getViewModels(tasks);
			return vms;
		}

		protected async Task<IEnumerable<DocumentViewModel>> LoadDocuments(CancellationToken ct)
		{
			if (IsOffline)
			{
				return null;
			}

			// Re-read so the request uses the current shared filter.
			Filter = DocumentFilter.GetInstance();
			var work = await DocumentRepository.GetDocuments(Filter, ct);
			var list = work;

			if (list == null)
			{
				return new List<DocumentViewModel>();
			}
			// Server keys are mapped to the names TaskInfo reads. For example, PRIORITY 2 with no
			// DOC_IMPORTANT gives DOC_IMPORTANT true, and PRIORITY 0 gives false. PRIORITY must be
			// boxed as a long for the cast to succeed. NAME, DESCRIPT and DATEPLAN must be present
			// whenever their target key is missing, or the indexer throws.
			foreach (var item in list)
			{
				if (!item.ContainsKey("DOC_CAPTION"))
				{
					item.Add("DOC_CAPTION", item["NAME"]);
				}
				if (!item.ContainsKey("DOC_TEXT"))
				{
					item.Add("DOC_TEXT", item["DESCRIPT"]);
				}
				if (!item.ContainsKey("DOC_PLANDATE"))
				{
					item.Add("DOC_PLANDATE", item["DATEPLAN"]);
				}
				if (!item.ContainsKey("DOC_IMPORTANT"))
				{
					item.Add("DOC_IMPORTANT", (int)(long)item["PRIORITY"] > 0);
				}
				if (!item.ContainsKey("ISREAD"))
				{
					item.Add("ISREAD", 1);
				}
				if (!item.ContainsKey("IS_DOC_TEXTHTML"))
				{
					item.Add("IS_DOC_TEXTHTML", true);
				}
			}

			var json = JsonConvert.SerializeObject(list, new JsonSerializerSettings() { DateFormatHandling = DateFormatHandling.MicrosoftDateFormat });
			TasksList = JsonConvert.DeserializeObject<List<TaskInfo>>(json, new JsonDateTimeConverter());

			if (TasksList == null)
			{
				return new List<DocumentViewModel>();
			}

			// In one Realm write, the folder is created with the AllInbox name if absent, and its
			// task list is cleared and refilled, so the cache mirrors the latest server result.
			_realm.Write(() =>
			{
				var dbFolder = _realm.Find<Folder>(Filter.Folder);
				if (dbFolder == null)
				{
					dbFolder = new Folder()
					{
						Code = Filter.Folder,
						Name = Resources.AllInbox
					};
					dbFolder = _realm.Add(dbFolder);
				}
				var tasks = dbFolder.GetTasks();
				tasks.Clear();
				foreach (var task in TasksList)
				{
					tasks.Add(task);
				}
			});

			var vms = getViewModels(TasksList);
			return vms;
		}

		private async Task resetDocuments(IEnumerable<DocumentViewModel> documents)
		{
			if (documents == null)
			{
				return;
			}
			// Copied before Reset so a lazy sequence is enumerated only once.
			var tempList = new List<DocumentViewModel>(documents);
			Documents.Reset(tempList);
			await MakeFilteredDocuments();
		}

		CancellationTokenSource _lastCancelSource;

		public async Task MakeFilteredDocuments()
		{
			// Refiltering replaces the visible set, so all checks are cleared and a
			// TaskCheckAction message with a null task is sent.
			if (ShowMultiChoiceButtons)
			{
				foreach (var doc in FilteredDocuments)
				{
					doc.IsChecked = false;
				}
				MessagingCenter.Send<ApplicationBase, DocumentViewModel>(ApplicationBase.Current, "TaskCheckAction", null);
			}

			// The previous run's token is cancelled 200 ms later, so an earlier filter still
			// pending by then never writes its result over the newer one.
			_lastCancelSource?.CancelAfter(200);
			_lastCancelSource = new CancellationTokenSource();
			var ct = _lastCancelSource.Token;
			try
			{
				// Filtering runs on a pool thread. The continuation runs on the caller's
				// synchronization context, so FilteredDocuments and NoItems are updated there.
				await Task.Factory.StartNew(() =>
				{
					return filterDocuments(SearchText, Documents);
				}, ct).ContinueWith(t =>
				{
					if (t.IsFaulted) return;
					if (t.IsCanceled) return;
					FilteredDocuments.Reset(t.Result);
					NoItems = FilteredDocuments.Count == 0;
				}, ct, TaskContinuationOptions.None, TaskScheduler.FromCurrentSynchronizationContext());
			}
			catch (TaskCanceledException) { }
		}

		/// <summary>
		/// Matches are case-insensitive substring hits in Requisites, DocType or ShortInfo; for
		/// example, "inv" matches a DocType of "Invoice". Null or empty text keeps every item. Each
		/// kept item, the same object as in Documents, gets ShowMultiChoiceButton set, forced false
		/// when ExternalSource equals the fixed marker under Text.CompareEx.
		/// </summary>
		private ObservableCollectionFast<DocumentViewModel> filterDocuments(string searchText, ObservableCollectionFast<DocumentViewModel> allDocuments)
		{
			if (searchText == null)
			{
				searchText = "";
			}
			var filteredDocuments = new ObservableCollectionFast<DocumentViewModel>();
			if (!string.IsNullOrEmpty(searchText))
			{
				foreach (var item in allDocuments)
				{
					if (item.Requisites != null && item.Requisites.IndexOf(searchText, StringComparison.CurrentCultureIgnoreCase) != -1 ||
						item.DocType != null && item.DocType.IndexOf(searchText, StringComparison.CurrentCultureIgnoreCase) != -1 ||
						item.ShortInfo != null && item.ShortInfo.IndexOf(searchText, StringComparison.CurrentCultureIgnoreCase) != -1)
					{
						if (!string.IsNullOrEmpty(item.ExternalSource) && Text.CompareEx(item.ExternalSource, "\u0421"))
						{
							item.ShowMultiChoiceButton = false; // отдельное правило для заданий со статусом "С" Согласование бюдж зарос
						}
						else
						{
							item.ShowMultiChoiceButton = ShowMultiChoiceButtons;
						}
						filteredDocuments.Add(item);
					}
				}
			}
			else
			{
				foreach (var item in allDocuments)
				{
					if (!string.IsNullOrEmpty(item.ExternalSource) && Text.CompareEx(item.ExternalSource, "\u0421"))
					{
						item.ShowMultiChoiceButton = false; // отдельное правило для заданий со статусом "С" Согласование бюдж зарос
					}
					else
					{
						item.ShowMultiChoiceButton = ShowMultiChoiceButtons;
					}
					filteredDocuments.Add(item);
				}
			}
			return new ObservableCollectionFast<DocumentViewModel>(filteredDocuments);
		}

		/// <summary>
		/// Null input gives an empty list.
		/// </summary>
		private IEnumerable<DocumentViewModel> getViewModels(IEnumerable<TaskInfo> tasks)
		{
			var res = new List<DocumentViewModel>();
			foreach (TaskInfo taskInfo in tasks ?? new List<TaskInfo>())
			{
				res.Add(new DocumentViewModel(taskInfo));
			}
			return res;
		}

		/// <summary>
		/// Returns the item after the one with the given id, wrapping from last to first. With ids
		/// [5, 7, 9], 7 gives 9 and 9 gives 5. An id not present leaves index at -1 and yields the
		/// first item. With fewer than two items there is no other item, so it returns null.
		/// </summary>
		public DocumentViewModel GetNextTask(int id)
		{
			if (FilteredDocuments.Count < 2)
			{
				return null;
			}
			var index = -1;
			for (int i = 0; i < FilteredDocuments.Count; i++)
			{
				if (FilteredDocuments[i].Id == id)
				{
					index = i;
					break;
				}
			}
			if (index == FilteredDocuments.Count - 1)
			{
				index = -1;
			}
			return FilteredDocuments[index + 1];
		}

		/// <summary>
		/// Removes the item from both in-memory lists, then deletes every stored TaskInfo with that
		/// id, even when none was found in Documents.
		/// </summary>
		public void DeleteTask(int deleteTaskId)
		{
			var dv = Documents.FirstOrDefault(d => d.Id == deleteTaskId);
			if (dv != null)
			{
				Documents.Remove(dv);
				FilteredDocuments.Remove(dv);
			}
			_realm.Write(() =>
			{
				var dbTask = _realm.All<TaskInfo>().Where(i => i.Id == deleteTaskId);
				_realm.RemoveRange(dbTask);
			});
		}

		public void UpdateTask(EditTaskViewModel editVM)
		{
			// Only the visible list is searched, so an item hidden by the filter keeps its old
			// in-memory values while its stored copy is still updated.
			var dv = FilteredDocuments.FirstOrDefault(d => d.Id == editVM.Id);
			if (dv != null)
			{
				dv.ResolutionDate = editVM.DatePlan;
				dv.ResolutionText = editVM.ResolutionText;
				dv.ShortInfo = editVM.ResolutionDescription;
				dv.Requisites = editVM.Requisites;
				dv.DocType = editVM.DocType;
				dv.Status = editVM.Status;
			}
			var participants = new List<Participant>();
			// Null co-executor or observer lists count as empty. Stored participants are replaced
			// wholesale, co-executors first, then observers.
			foreach (User user in editVM.CoExecutors ?? new ObservableCollection<User>())
			{
				participants.Add(new Participant(user.Id, user.Name, "COEXECUTOR"));
			}
			foreach (User user in editVM.Observers ?? new ObservableCollection<User>())
			{
				participants.Add(new Participant(user.Id, user.Name, "OBSERVER"));
			}
			_realm.Write(() =>
			{
				var dbTasks = _realm.All<TaskInfo>().Where(t => t.Id == editVM.Id);
				foreach (var dbTask in dbTasks)
				{
					dbTask.DatePlanOffset = editVM.DatePlan;
					dbTask.Name = editVM.ResolutionText;
					dbTask.DocText = editVM.ResolutionDescription;
					dbTask.Caption = editVM.Requisites;
					dbTask.DocType = editVM.DocType;
					dbTask.Participants.Clear();
					foreach (var participant in participants)
					{
						dbTask.Participants.Add(participant);
					}
					dbTask.Status = editVM.Status;
					// Performer must be non-null, since its Id and Name are read without a check.
					dbTask.PerformerId = editVM.Performer.Id;
					dbTask.Performer = editVM.Performer.Name;
				}
			});
		}

		/// <summary>
		/// Does the same clear-and-refill of the folder's tasks as LoadDocuments, using TasksList.
		/// A folder that is not found is built with the AllInbox name.
		/// </summary>
		private void replaceFolderTasks()
		{
			var dbFolder = _realm.Find<Folder>(Filter.Folder);
			if (dbFolder == null)
			{
				dbFolder = new Folder()
				{
					Code = Filter.Folder,
					Name = Resources.AllInbox
				};
			}
			var tasks = dbFolder.GetTasks();
			tasks.Clear();
			foreach (var task in TasksList)
			{
				tasks.Add(task);
			}
		}
	}
}
