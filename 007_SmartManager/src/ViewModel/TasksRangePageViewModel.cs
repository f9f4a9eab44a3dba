/*
 * Shows a fixed set of tasks chosen by id, first from the local Realm cache and then from the
 * server. The id list given to the constructor drives both the cache lookup and the server
 * request, so it must be set before any refresh. A refresh loads dictionaries from the repository,
 * fills in missing keys, turns them into TaskInfo through a JSON round trip and wraps each in a
 * DocumentViewModel. Tasks holds the full list and FilteredTasks the subset matching SearchText,
 * rebuilt by MakeFilteredTasks on a background task and published on the UI context. Edits and
 * deletions change both the in-memory items and the Realm records.
 */
using Realms;
using Common.CoreStandard;
using Common.CoreStandard.Converters;
using Common.CoreStandard.Model;
using Common.CoreStandard.Tools;
using Common.CoreStandard.ViewModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using SmartManager.Helpers;
using SmartManager.Model;
using SmartManager.Repository;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace SmartManager.ViewModel
{
    public class TasksRangePageViewModel : BaseViewModel
    {
        Realm _realm;
        private IList<int> _tasksRange;
        private ObservableCollectionFast<DocumentViewModel> _tasks;
        private ObservableCollectionFast<DocumentViewModel> _filteredTasks;

        private GridLength _menuButtonWidth = 0;
        private bool _isCardsView = false;

        private bool _noItems = false;
        /// <summary>
        /// Captured once at construction; LoadTasks skips the server while this is true.
        /// </summary>
        private bool _isOffline = !ApplicationBase.IsNetworkReachable;

        private string _searchText;
        private bool _isSearch;
        private Command _refreshTasksCommand;
        private CancellationTokenSource _refreshDocsCancelSource;

        //Блокировка на время обновления списка документов
        private Refreshing _refreshDocsRefreshing;
        private Busy _refreshDocsBusy;

        //"Флажок" для блокировки потока
        private IDisposable _refreshingFlag;
        /// <summary>
        /// Source of the most recent filter run; the next MakeFilteredTasks call schedules it for
        /// cancellation.
        /// </summary>
        private CancellationTokenSource _lastCancelSource;

        public TasksRangePageViewModel()
        {
            // The parameterless constructor leaves the id range null, so the cache lookup returns
            // no tasks.
            _realm = RealmHelper.GetInstance();
            Tasks = new ObservableCollectionFast<DocumentViewModel>();
            FilteredTasks = new ObservableCollectionFast<DocumentViewModel>();
        }

        public TasksRangePageViewModel(IList<int> idList) : this()
        {
            _tasksRange = idList;
            var savedTasks = getSavedTasks();                        
            // The returned task is not awaited, so FilteredTasks fills in after the constructor
            // returns.
            resetTasks(getViewModels(savedTasks));
        }
       
        /// <summary>
        /// Загружает сохранённые в базе задачи
        /// </summary>
        private List<TaskInfo> getSavedTasks()
        {
            // Looks up each id in turn, so results keep the order of the id list. Ids missing from
            // the database are skipped and repeated ids repeat. E.g. ids [5, 9, 5] with 9 not
            // cached give [task 5, task 5].
            var res = new List<TaskInfo>();
            if (_tasksRange == null || _tasksRange.Count == 0)
            {
                return res;
            }

            foreach (var id in _tasksRange)
            {
                var t = _realm.All<TaskInfo>().FirstOrDefault(x => x.Id == id);
                if (t != null)
                {
                    res.Add(t);
                }
            }
            return res;
        }

        /// <summary>
        /// Static, so the last server load from any instance is visible here.
        /// </summary>
        public static List<TaskInfo> TasksList { get; set; }

        public ObservableCollectionFast<DocumentViewModel> Tasks
        {
            get => _tasks;
            set => SetPropertyChanged(ref _tasks, value);
        }

        public ObservableCollectionFast<DocumentViewModel> FilteredTasks
        {
            get => _filteredTasks;
            set => SetPropertyChanged(ref _filteredTasks, value);
        }

        public bool IsCardsView
        {
            get => _isCardsView;
            set => SetPropertyChanged(ref _isCardsView, value);
        }

        public bool NoItems
        {
            get => _noItems;
            set => SetPropertyChanged(ref _noItems, value);
        }

        public GridLength MenuButtonWidth
        {
            get => _menuButtonWidth;
            set => SetPropertyChanged(ref _menuButtonWidth, value);
        }

        public string SearchText
        {
            get => _searchText;
            set
            {
                SetPropertyChanged(ref _searchText, value, nameof(SearchText));
                IsSearch = !string.IsNullOrEmpty(value);
            }
        }

        public bool IsSearch
        {
            get => _isSearch;
            set
            {
                SetPropertyChanged(ref _isSearch, value);
            }
        }

        public bool IsOffline
        {
            get => _isOffline;
            set => SetPropertyChanged(ref _isOffline, value);
        }

        /// <summary>
        /// Команда обновления списка документов при по запросу пользователя
        /// </summary>
        public Command RefreshTasksCommand
        {
            // Created lazily on first read; the user-triggered path uses the Refreshing indicator
            // instead of Busy.
            get { return _refreshTasksCommand ?? (_refreshTasksCommand = new Command(async () => await refreshTasks(true))); }
        }

        /// <summary>
        /// Обновление списка документов
        /// </summary>
        public async Task RefreshTasks()
        {
            await refreshTasks(false);
        }

        private async Task refreshTasks(bool userRefreshed)
        {
            // A new refresh cancels the previous one and releases its indicator, so only the
            // latest run owns the source and flag.
            _refreshDocsCancelSource?.Cancel();
            _refreshingFlag?.Dispose();

            // Создане нового CancellationTokenSource, для возможности дальнейшей отмены        
            _refreshDocsCancelSource = new CancellationTokenSource();

            if (!userRefreshed)
            {
                _refreshingFlag = new Busy(this);
            }
            else
            {
                _refreshingFlag = new Refreshing(this);
            }

            var token = _refreshDocsCancelSource.Token;
            try
            {
                token.ThrowIfCancellationRequested();

                // With nothing on screen yet, cached tasks are shown first so the list is not
                // blank while the server request runs.
                if (FilteredTasks == null || FilteredTasks.Count == 0)
                {
                    var savedTasks = getSavedTasks();
                    await resetTasks(getViewModels(savedTasks));
                }


                token.ThrowIfCancellationRequested();
                // Returns null when offline; resetTasks then keeps the list already shown.
                var onlineTasks = await LoadTasks(token);

                token.ThrowIfCancellationRequested();
                await this.resetTasks(onlineTasks);                
                _refreshDocsCancelSource?.Dispose();
                _refreshDocsCancelSource = null;
                _refreshingFlag?.Dispose();
                // On success the refresh gives up its source and indicator; on cancellation they
                // are left alone because a newer refresh owns them.
                _refreshingFlag = null;
            }
            catch (OperationCanceledException e1)
            {

            }
            catch (Exception)
            {
                // A failed load releases its indicator unless a newer refresh has taken over.
                if (_refreshDocsCancelSource != null && _refreshDocsCancelSource.Token == token)
                {
                    _refreshDocsCancelSource.Dispose();
                    _refreshDocsCancelSource = null;
                    _refreshingFlag?.Dispose();
                    _refreshingFlag = null;
                }
            }
        }

        /// <summary>
        /// Загружает задачи с сервера
        /// </summary>
        protected async Task<IEnumerable<DocumentViewModel>> LoadTasks(CancellationToken ct)
        {
            // Null, not an empty list, so the caller can tell "no network" from "no tasks".
            if (IsOffline)
            {
                return null;
            }

            List<Dictionary<string, object>> doclist = await DocumentRepository.GetTasksRange(_tasksRange, ct);
            if (doclist == null)
            {
                return new List<DocumentViewModel>();
            }

            // Fills the document-style keys that DocumentViewModel reads from the task's own keys
            // when the server omits them. A missing source key such as NAME throws
            // KeyNotFoundException, which refreshTasks catches.
            foreach (var task in doclist)
            {
                if (!task.ContainsKey("DOC_CAPTION"))
                {
                    task.Add("DOC_CAPTION", task["NAME"]);
                }

                if (!task.ContainsKey("DOC_TEXT"))
                {
                    task.Add("DOC_TEXT", task["DESCRIPT"]);
                }

                if (!task.ContainsKey("DOC_PLANDATE"))
                {
                    task.Add("DOC_PLANDATE", task["DATEPLAN"]);
                }

                if (!task.ContainsKey("DOC_IMPORTANT"))
                {
                    // The boxed value is unboxed as long before narrowing, e.g. PRIORITY 2 gives
                    // true and 0 gives false.
                    task.Add("DOC_IMPORTANT", (int)(long)task["PRIORITY"] > 0);
                }

                if (!task.ContainsKey("ISREAD"))
                {
                    task.Add("ISREAD", 1);
                }

                if (!task.ContainsKey("IS_DOC_TEXTHTML"))
                {
                    task.Add("IS_DOC_TEXTHTML", true);
                }
            }

            // A serialize-then-deserialize round trip turns the loose dictionaries into TaskInfo
            // objects. Dates are written in the Microsoft date format and read back with
            // JsonDateTimeConverter.
            TasksList = JsonConvert.DeserializeObject<List<TaskInfo>>(JsonConvert.SerializeObject(doclist,
                                                                            new JsonSerializerSettings
                                                                            {
                                                                                DateFormatHandling = DateFormatHandling.MicrosoftDateFormat
                                                                            }), new JsonDateTimeConverter());
            if (TasksList == null)
            {
                return new List<DocumentViewModel>();
            }

            return getViewModels(TasksList);
        }

        private async Task resetTasks(IEnumerable<DocumentViewModel> tasks)
        {
            // Null comes from the offline path and leaves both lists as they are.
            if (tasks == null)
            {
                return;
            }

            // Copies the input so Tasks.Reset gets a concrete list before filtering runs against
            // the new content.
            var list = new List<DocumentViewModel>(tasks);
            Tasks.Reset(list);
            await MakeFilteredTasks();
        }

        /// <summary>
        /// Фильтрация
        /// </summary>
        public async Task MakeFilteredTasks()
        {
	        // Таймаут перед фильтрацией чтобы не было фильтрации для каждой введённой буквы.
	        _lastCancelSource?.CancelAfter(200);
	
	        _lastCancelSource = new System.Threading.CancellationTokenSource();
	        var ct = _lastCancelSource.Token;
	
	        try
	        {
		        // Filtering runs off the UI thread. The continuation runs on the captured
		        // synchronization context, so FilteredTasks and NoItems are changed only there.
		        await Task.Factory.StartNew(() => filterTasks(SearchText, Tasks), ct)
			        .ContinueWith(t =>
			                      {
				                      // A faulted or cancelled filter leaves the current
				                      // FilteredTasks in place.
				                      if (t.IsFaulted || t.IsCanceled)
				                      {
					                      return;
				                      }
				                      FilteredTasks.Reset(t.Result);
				                      NoItems = FilteredTasks.Count == 0;
			                      }, ct,
			                      TaskContinuationOptions.None,
			                      TaskScheduler.FromCurrentSynchronizationContext());
	        }
	        catch (TaskCanceledException e)
	        {
	        }
        }

        /// <summary>
        /// A null or empty search copies every task. Otherwise a task matches when Requisites,
        /// DocType or ShortInfo contains the text in a case-insensitive, current-culture search,
        /// e.g. "ord" matches a ShortInfo of "Order 5".
        /// </summary>
        private ObservableCollectionFast<DocumentViewModel> filterTasks(string searchText, ObservableCollectionFast<DocumentViewModel> allTasks)
        {
            if (searchText == null)
            {
                searchText = "";
            }

            var filtered = new ObservableCollectionFast<DocumentViewModel>();
            if (!string.IsNullOrEmpty(searchText))
            {
                foreach (var task in allTasks)
                {
                    if ((task.Requisites != null && task.Requisites.IndexOf(searchText, StringComparison.CurrentCultureIgnoreCase) != -1)
                        || (task.DocType != null && task.DocType.IndexOf(searchText, StringComparison.CurrentCultureIgnoreCase) != -1)
                        || (task.ShortInfo != null && task.ShortInfo.IndexOf(searchText, StringComparison.CurrentCultureIgnoreCase) != -1))
                    {
                        filtered.Add(task);
                    }
                }
            }
            else
            {
                filtered.AddRangeTop(allTasks, false);
            }

            // The filtered items are the same DocumentViewModel instances as in Tasks, so changing
            // one item changes it in both lists.
            return new ObservableCollectionFast<DocumentViewModel>(filtered);
        }

        private IEnumerable<DocumentViewModel> getViewModels(IEnumerable<TaskInfo> tasks)
        {
            var viewModels = new List<DocumentViewModel>();
            foreach (var task in tasks ?? new List<TaskInfo>())
            {
                // Every item is marked as part of a range and not current.
                var vm = new DocumentViewModel(task);
                vm.IsCurrent = false;
                vm.IsRange = true;
                viewModels.Add(vm);
            }

            return viewModels;
        }

        /// <summary>
        /// Returns the item after the one with the given id, wrapping from the last to the first.
        /// It returns null when fewer than two items are shown. With ids [3, 7, 9]: after 7 comes
        /// 9, after 9 comes 3, and an unknown id such as 42 leaves index at -1 and returns 3.
        /// </summary>
        public DocumentViewModel GetNextTask(int id)
        {
            if (FilteredTasks.Count < 2)
            {
                return null;
            }

            int index = -1;

            for (int i = 0; i < FilteredTasks.Count; i++)
            {
                if (FilteredTasks[i].Id == id)
                {
                    index = i;
                    break;
                }
            }

            if (index == FilteredTasks.Count - 1)
            {
                index = -1;
            }


            var item = FilteredTasks[index + 1];

            return item;
        }

        public void DeleteTask(int deleteTaskId)
        {
            // The instance found in Tasks is also removed from FilteredTasks, which holds the same
            // object when it passed the filter.
            var vm = Tasks.FirstOrDefault(d => d.Id == deleteTaskId);
            if (vm != null)
            {
                Tasks.Remove(vm);
                FilteredTasks.Remove(vm);
            }

            // Removes every stored record with the id, whether or not it was in the loaded list.
            _realm.Write(()  =>
            {
                var items = _realm.All<TaskInfo>().Where(i => i.Id == deleteTaskId);
                _realm.RemoveRange(items);
            });            
        }

        public void UpdateTask(EditTaskViewModel editVM)
        {
            // Only an item present in FilteredTasks is updated in memory. Because it is the same
            // instance as in Tasks, both lists see the change. A task filtered out keeps its old
            // values until the next load.
            var vm = FilteredTasks.FirstOrDefault(d => d.Id == editVM.Id);
            if (vm != null)
            {
                vm.ResolutionDate = editVM.DatePlan;
                vm.ResolutionText = editVM.ResolutionText;
                vm.ShortInfo = editVM.ResolutionDescription;
                vm.Requisites = editVM.Requisites;
                vm.DocType = editVM.DocType;
                vm.Status = editVM.Status;
            }

            // Co-executors are added before observers; a null collection counts as empty.
            var participants = new List<Participant>();
            foreach (var item in editVM.CoExecutors ?? new ObservableCollection<User>())
            {
                participants.Add(new Participant(item.Id, item.Name, "COEXECUTOR"));
            }

            foreach (var item in editVM.Observers ?? new ObservableCollection<User>())
            {
                participants.Add(new Participant(item.Id, item.Name, "OBSERVER"));
            }

            _realm.Write(() =>
            {
                var tasks = _realm.All<TaskInfo>()
                    .Where(t => t.Id == editVM.Id);

                foreach (var task in tasks)
                {
                    task.DatePlanOffset = editVM.DatePlan;
                    task.Name = editVM.ResolutionText;
                    task.DocText = editVM.ResolutionDescription;
                    task.Caption = editVM.Requisites;
                    task.DocType = editVM.DocType;

                    // The stored participant list is replaced as a whole, not merged.
                    task.Participants.Clear();
                    foreach (var participant in participants)
                    {
                        task.Participants.Add(participant);
                    }
                    
                    task.Status = editVM.Status;
                    // editVM.Performer must not be null, or the dereference throws inside the
                    // write transaction.
                    task.PerformerId = editVM.Performer.Id;                    
                    task.Performer = editVM.Performer.Name;

                }
            });
        }
    }
}
