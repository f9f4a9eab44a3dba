/*
 * View model for editing one case. It loads the case's header fields, subtasks, participants,
 * comments and attachments, either from a summary view model or from full details fetched from the
 * server or the local Realm store. Edits to the text and date properties trigger a delayed save to
 * the server. Status, folder, participant, comment and attachment changes are sent to the server,
 * and only successful ones are written back into Realm. Several of these operations update the UI
 * first and roll back with a toast on failure. A shared `_fillingData` flag stops loaded values
 * from being saved back.
 */
using Acr.UserDialogs;
using Common.CoreStandard;
using Common.CoreStandard.Helpers;
using Common.CoreStandard.Model;
using Common.CoreStandard.Tools;
using Common.CoreStandard.ViewModel;
using Plugin.FilePicker.Abstractions;
using Realms;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SmartManager.Interfaces;
using SmartManager.Repository;
using SmartManager.Helpers;
using SmartManager.Model;
using SmartManager.Model.Result;
using SmartManager.Model.TaskKey;
using SmartManager.Properties;
using Xamarin.Essentials;
using Xamarin.Forms;
using Plugin.CustomFilePicker.Abstractions;
using Settings = SmartManager.Helpers.Settings;

namespace SmartManager.ViewModel
{
	public class EditCaseViewModel : CaseViewModel
	{
		#region Внутренние поля

		/// <summary>
		/// Participants currently shown. ChangeParticipants replaces the whole collection rather
		/// than editing it.
		/// </summary>
		private ObservableCollection<User> _participants = new ObservableCollection<User>();
		/// <summary>
		/// Every stored user, sorted by name. It is used to resolve comment authors and subtask
		/// users by Id.
		/// </summary>
		private ObservableCollectionFast<User> _allUsers = new ObservableCollectionFast<User>();
		private ObservableCollectionFast<AttachmentViewModel> _attachments = new ObservableCollectionFast<AttachmentViewModel>();
		private ObservableCollectionFast<CommentViewModel> _comments = new ObservableCollectionFast<CommentViewModel>();

		/// <summary>
		/// Realm instance taken once in the constructor. Every Realm read and write in this class
		/// goes through it.
		/// </summary>
		private Realm _realm;
		/// <summary>
		/// True while properties are being set from loaded data, so their setters do not call
		/// save().
		/// </summary>
		private bool _fillingData;

		private string _name;
		private string _purpose;
		private DateTime _dateFrom;
		private DateTime _dateTo;
		private string _comm;
		private CaseFolder _folder;
		private ObservableCollectionFast<DetailViewModel> _subTasks;
		private bool _noItems;
		private bool _hasAttachments;
		private string _messageText;

		private Command _refreshDetailsCommand;
		/// <summary>
		/// State of the current refresh. At most one of `_refreshTasksRefreshing` and
		/// `_refreshTasksBusy` is set, depending on whether the user started the refresh.
		/// </summary>
		private CancellationTokenSource _refreshTasksCancelSource;
		private Refreshing _refreshTasksRefreshing;
		private Busy _refreshTasksBusy;
		/// <summary>
		/// Cancels a pending delayed save when a newer edit arrives.
		/// </summary>
		private CancellationTokenSource _saveCancelSource;

		#endregion

		#region События

		/// <summary>
		/// OnCaseChanged fires after a successful header save. NeedRefreshOverflow fires whenever
		/// folder, participants or loaded details change what the view shows.
		/// </summary>
		public event EventHandler<EventArgs> OnCaseChanged;
		public event EventHandler<EventArgs> CommentAdded;
		public event EventHandler<EventArgs> AttachmentAdded;
		public event EventHandler<EventArgs> NeedRefreshOverflow;

		#endregion

		#region CTOR

		/// <summary>
		/// Materialises all UserInfo rows before sorting, so ordering by name happens in memory.
		/// Subtasks starts empty so that fillSubtasks can Clear or Reset it.
		/// </summary>
		public EditCaseViewModel()
		{
			_realm = RealmHelper.GetInstance();
			var allUsers = _realm.All<UserInfo>().ToList().OrderBy(i => i.Name);
			AllUsers.Reset(allUsers.Select(info => info.ToUser()).ToList());

			Subtasks = new ObservableCollectionFast<DetailViewModel>();
		}

		#endregion

		#region Свойства

		/// <summary>
		/// A save is scheduled only when SetPropertyChanged reports a real change. Purpose,
		/// DateFrom, DateTo and Comm follow the same pattern.
		/// </summary>
		public override string Name
		{
			get => _name;
			set
			{
				if (SetPropertyChanged(ref _name, value))
				{
					save();
				}
			}
		}

		public override string Purpose
		{
			get => _purpose;
			set
			{
				if (SetPropertyChanged(ref _purpose, value))
				{
					save();
				}
			}
		}

		public override DateTime DateFrom
		{
			get => _dateFrom;
			set
			{
				if (SetPropertyChanged(ref _dateFrom, value))
				{
					save();
				}
			}
		}

		public override DateTime DateTo
		{
			get => _dateTo;
			set
			{
				if (SetPropertyChanged(ref _dateTo, value))
				{
					save();
				}
			}
		}

		public override string Comm
		{
			get => _comm;
			set
			{
				if (SetPropertyChanged(ref _comm, value))
				{
					save();
				}
			}
		}

		/// <summary>
		/// Unlike the header fields, setting Folder does not save. Server changes go through
		/// ChangeFolder.
		/// </summary>
		public CaseFolder Folder
		{
			get => _folder;
			set => SetPropertyChanged(ref _folder, value);
		}

		public ObservableCollectionFast<DetailViewModel> Subtasks
		{
			get => _subTasks;
			set => SetPropertyChanged(ref _subTasks, value);
		}

		public bool NoItems
		{
			get => _noItems;
			set => SetPropertyChanged(ref _noItems, value);
		}

		public ObservableCollection<User> Participants
		{
			get => _participants;
			set => SetPropertyChanged(ref _participants, value);
		}

		public ObservableCollectionFast<User> AllUsers
		{
			get => _allUsers;
			set => SetPropertyChanged(ref _allUsers, value);
		}

		public ObservableCollectionFast<AttachmentViewModel> Attachments
		{
			get => _attachments;
			set => SetPropertyChanged(ref _attachments, value);
		}

		public bool HasAttachments
		{
			get => _hasAttachments;
			set => SetPropertyChanged(ref _hasAttachments, value);
		}

		public ObservableCollectionFast<CommentViewModel> Comments
		{
			get => _comments;
			set => SetPropertyChanged(ref _comments, value);
		}

		public string MessageText
		{
			get => _messageText;
			set => SetPropertyChanged(ref _messageText, value);
		}

		/// <summary>
		/// Created lazily on first use. This is the user-initiated refresh path, which shows the
		/// Refreshing indicator instead of Busy.
		/// </summary>
		public Command RefreshDetailsCommand => _refreshDetailsCommand ??
			(_refreshDetailsCommand = new Command(async () => await refreshDetails(true)));

		#endregion

		#region Заполнение данных

		/// <summary>
		/// Copies header fields from a summary view model, with `_fillingData` set so none of the
		/// setters saves. Folder, participants, attachments and comments are not set here; they
		/// arrive with a later refresh.
		/// </summary>
		public void Fill(CaseViewModel caseViewModel)
		{
			Id = caseViewModel.Id;
			Settings.CurrentCaseId = caseViewModel.Id;
			// This is null if the case details were never stored locally, in which case
			// fillSubtasks clears the list.
			var caseDetails = _realm.All<CaseDetails>().FirstOrDefault(c => c.Id == Id);

			fillSubtasks(caseDetails?.Tasks);

			_fillingData = true;
			Name = caseViewModel.Name;
			Purpose = caseViewModel.Purpose;
			DateFrom = caseViewModel.DateFrom;
			DateTo = caseViewModel.DateTo;
			Status = caseViewModel.Status;
			Comm = caseViewModel.Comm;
			UserIdAdd = caseViewModel.UserIdAdd;
			FioAdd = caseViewModel.FioAdd;
			DateAdd = caseViewModel.DateAdd;

			HasOrig = caseViewModel.HasOrig;
			HasComm = caseViewModel.HasComm;

			_fillingData = false;
		}

		/// <summary>
		/// Ignores null details. HasOrig and HasComm come from the stored attachment and comment
		/// counts, for example 2 attachments gives HasOrig true.
		/// </summary>
		private void fillCaseDetails(CaseDetails details)
		{
			if (details == null)
				return;

			_fillingData = true;

			Name = details.Name;
			Purpose = details.Purpose;
			DateFrom = details.DateFrom;
			DateTo = details.DateTo;
			Status = details.Status;
			Comm = details.Comm;
			UserIdAdd = details.UserIdAdd;
			FioAdd = details.FioAdd;
			DateAdd = details.DateAdd;

			Folder = new CaseFolder(details.FolderCode, details.FolderName);

			HasOrig = details.Attachments.Count > 0;
			HasComm = details.Comments.Count > 0;

			fillParticipants(details.Participants);

			fillAttachments(details.Attachments);
			fillComments(details.Comments);

			// Raised before `_fillingData` is cleared, so any handler that sets properties here
			// does not trigger a save.
			NeedRefreshOverflow?.Invoke(null, EventArgs.Empty);
			_fillingData = false;
		}

		private void fillAttachments(IList<Attachment> attachments)
		{
			// Clearing first means a null list leaves the collection empty. HasAttachments is
			// recomputed from the rebuilt list.
			Attachments.Clear();
			foreach (var attachment in attachments ?? new List<Attachment>())
			{
				Attachments.Add(new AttachmentViewModel(attachment));
			}
			HasAttachments = Attachments.Count > 0;
		}

		/// <summary>
		/// Async void with a 50 ms delay, so the comment list is rebuilt after fillCaseDetails has
		/// returned. Authors are matched against AllUsers by UserId; an unknown id gives a null
		/// user.
		/// </summary>
		private async void fillComments(IList<Comment> comments)
		{
			await Task.Delay(50);
			var models = new List<CommentViewModel>();
			foreach (var comment in comments ?? new List<Comment>())
			{
				var user = AllUsers.FirstOrDefault(u => u.Id == comment.UserId);
				models.Add(new CommentViewModel(comment, user));
			}
			Comments.Reset(models);
		}

		/// <summary>
		/// Clears first, so a null list leaves no participants. Each SimpleParticipant becomes a
		/// User with only Id and Name.
		/// </summary>
		private void fillParticipants(IList<SimpleParticipant> participants)
		{
			Participants.Clear();
			if (participants == null)
				return;

			foreach (var participant in participants)
			{
				Participants.Add(new User { Id = participant.UserId, Name = participant.Name });
			}
		}

		#endregion

		#region Методы получения данных

		public async Task RefreshCaseDetails()
		{
			await refreshDetails(false);
		}

		/// <summary>
		/// Cancels any earlier refresh and disposes its indicator before starting a new one. For
		/// example, if a second call arrives while the first is awaiting GetCaseDetails, the first
		/// run's token is cancelled. Its next ThrowIfCancellationRequested then throws into the
		/// empty catch, and it exits without touching the newer run's state.
		/// </summary>
		private async Task refreshDetails(bool userRefreshed)
		{
			_refreshTasksCancelSource?.Cancel();
			_refreshTasksRefreshing?.Dispose();
			_refreshTasksBusy?.Dispose();
			_refreshTasksRefreshing = null;
			_refreshTasksBusy = null;

			_refreshTasksCancelSource = new CancellationTokenSource();
			if (userRefreshed)
				_refreshTasksRefreshing = new Refreshing(this);
			else
				_refreshTasksBusy = new Busy(this);
			// Keeps this run's own indicator, because the fields may already belong to a newer run
			// by the time it finishes.
			var refreshingFlag = userRefreshed ? (IDisposable)_refreshTasksRefreshing : _refreshTasksBusy;
			var token = _refreshTasksCancelSource.Token;

			try
			{
				// Each check sits between steps, so a cancelled run neither fills details nor
				// replaces subtasks with stale data.
				token.ThrowIfCancellationRequested();
				var caseDetails = await GetCaseDetails(token);
				token.ThrowIfCancellationRequested();
				fillCaseDetails(caseDetails);
				token.ThrowIfCancellationRequested();
				fillSubtasks(caseDetails?.Tasks);
				// Reached only by a run that was not cancelled. It disposes its token source and
				// hides its indicator.
				_refreshTasksCancelSource?.Dispose();
				_refreshTasksCancelSource = null;
				refreshingFlag?.Dispose();
				_refreshTasksRefreshing = null;
				_refreshTasksBusy = null;
			}
			catch (OperationCanceledException) { }
		}

		/// <summary>
		/// When offline, it returns the stored copy, which is null if the case was never cached.
		/// When online, it stamps the downloaded object with this Id and upserts it. Missing task
		/// fields are filled in within the same write, so the changes land on the stored objects.
		/// </summary>
		protected async Task<CaseDetails> GetCaseDetails(CancellationToken ct)
		{
			if (!ApplicationBase.IsNetworkReachable)
				return _realm.Find<CaseDetails>(Id);

			var caseDetails = await CaseRepository.GetCaseDetails(Id, ct);
			if (caseDetails == null) return null;
			caseDetails.Id = Id;
			_realm.Write(() =>
			{
				_realm.Add(caseDetails, true);
				foreach (var c in caseDetails.Tasks ?? new List<TaskInfo>())
				{
					// Fills a task's Caption from Name when it is null. For example, Caption null
					// with Name "X" gives Caption "X". DocText falls back to Descript the same
					// way.
					if (c.Caption == null)
						c.Caption = c.Name;
					if (c.DocText == null)
						c.DocText = c.Descript;
					// Copies DatePlan only when DocPlanDate is unset (MinValue) and DatePlan is
					// set. An existing DocPlanDate is kept.
					if (c.DocPlanDate == DateTime.MinValue && c.DatePlan != DateTime.MinValue)
						c.DocPlanDate = c.DatePlan;
				}
			});
			return caseDetails;
		}

		/// <summary>
		/// Null clears the list. Otherwise TaskHelper builds the subtask view models using
		/// AllUsers, and Reset swaps the whole list at once.
		/// </summary>
		private void fillSubtasks(IList<TaskInfo> tasks)
		{
			if (tasks == null)
			{
				Subtasks.Clear();
				return;
			}

			var models = TaskHelper.GetSubtasksVMs(tasks, AllUsers);
			Subtasks.Reset(models);
		}

		/// <summary>
		/// Wraps each task in a DocumentViewModel. A null sequence yields an empty list.
		/// </summary>
		private static IEnumerable<DocumentViewModel> getViewModels(IEnumerable<TaskInfo> tasks)
		{
			var models = new List<DocumentViewModel>();
			foreach (var task in tasks ?? new List<TaskInfo>())
			{
				models.Add(new DocumentViewModel(task));
			}
			return models;
		}

		#endregion

		#region Методы сохранения данных

		/// <summary>
		/// Returns false when there is no result or no "SUCCESS" key. Otherwise the value is
		/// converted with Convert.ToBoolean.
		/// </summary>
		private async Task<bool> saveCase(CancellationToken ct)
		{
			var result = await CaseRepository.UpdateCase(Id, Name, Purpose, DateFrom, DateTo, Comm, ct);
			if (result == null || !result.ContainsKey("SUCCESS"))
				return false;
			return Convert.ToBoolean(result["SUCCESS"]);
		}

		/// <summary>
		/// Delayed save: it does nothing while filling or offline. Each call cancels the previous
		/// pending one and waits 1000 ms, so rapid edits collapse into one update carrying all
		/// current header fields. For example, typing "a" then "b" quickly cancels the first delay,
		/// which throws into the empty catch, and sends "ab" once.
		/// </summary>
		private async void save()
		{
			if (_fillingData || !ApplicationBase.IsNetworkReachable)
				return;

			_saveCancelSource?.Cancel();
			_saveCancelSource = new CancellationTokenSource();
			var token = _saveCancelSource.Token;
			try
			{
				await Task.Delay(1000, token);
				token.ThrowIfCancellationRequested();
				var success = await saveCase(token);
				token.ThrowIfCancellationRequested();
				if (success)
				{
					OnCaseChanged?.Invoke(this, new EventArgs());
					// Mirrors the saved values into both the Case list entry and the stored
					// CaseDetails, through their offset date properties, when those exist.
					_realm.Write(() =>
					{
						var originalCase = _realm.Find<Case>(Id);
						if (originalCase != null)
						{
							originalCase.Name = Name;
							originalCase.Purpose = Purpose;
							originalCase.DateFromOffset = DateFrom;
							originalCase.DateToOffset = DateTo;
							originalCase.Comm = Comm;
						}
						var originalCaseDetails = _realm.Find<CaseDetails>(Id);
						if (originalCaseDetails != null)
						{
							originalCaseDetails.Name = Name;
							originalCaseDetails.Purpose = Purpose;
							originalCaseDetails.DateFromOffset = DateFrom;
							originalCaseDetails.DateToOffset = DateTo;
							originalCaseDetails.Comm = Comm;
						}
					});
				}
				else
				{
					// On failure only a toast is shown. The edited values stay in the properties.
					ApplicationBase.Current.ShowToast(Resources.ErrorWhileSavingCase);
				}
				_saveCancelSource?.Dispose();
				_saveCancelSource = null;
			}
			catch (OperationCanceledException) { }
		}

		#endregion

		#region Изменение статуса документа

		/// <summary>
		/// No-op when the status is unchanged. Unlike the folder and participant changes, Status is
		/// set only after the server confirms.
		/// </summary>
		public async void ChangeStatus(string status)
		{
			if (status == Status)
				return;

			var result = await CaseRepository.ChangeStatus(Id, status);
			if (result.Success)
			{
				Status = status;
				_realm.Write(() =>
				{
					var caseItem = _realm.Find<Case>(Id);
					if (caseItem != null)
						caseItem.Status = status;
					var caseDetails = _realm.Find<CaseDetails>(Id);
					if (caseDetails != null)
						caseDetails.Status = status;
				});
			}
			else
			{
				ApplicationBase.Current.ShowToast(Resources.ErrorWhileChangingCaseStatus);
			}
		}

		#endregion

		#region Изменение папки документа

		/// <summary>
		/// Updates the view first and keeps a copy of the old folder to restore on failure. In
		/// Realm, the Case gets only the code, while CaseDetails gets both code and name.
		/// </summary>
		public async void ChangeFolder(CaseFolder folder)
		{
			if (folder.Code == Folder.Code)
				return;

			var oldFolder = new CaseFolder(Folder.Code, Folder.Name);

			Folder = folder;
			NeedRefreshOverflow?.Invoke(null, EventArgs.Empty);
			var result = await CaseRepository.AddToFolder(Id, folder.Code);
			if (result.Success)
			{
				_realm.Write(() =>
				{
					var caseItem = _realm.Find<Case>(Id);
					if (caseItem != null)
						caseItem.FolderCode = folder.Code;
					var caseDetails = _realm.Find<CaseDetails>(Id);
					if (caseDetails != null)
					{
						caseDetails.FolderCode = folder.Code;
						caseDetails.FolderName = folder.Name;
					}
				});
			}
			else
			{
				Folder = oldFolder;
				NeedRefreshOverflow?.Invoke(null, EventArgs.Empty);
				ApplicationBase.Current.ShowToast(Resources.ErrorWhileAddingCaseToFolder);
			}
		}

		#endregion

		#region Изменение списка участников документа

		/// <summary>
		/// Swaps in the new list immediately, then computes the differences by Id on a worker
		/// thread. For example, old {1,2} and new {2,3} removes 1 and adds 3. If nothing differs,
		/// no request is sent.
		/// </summary>
		public async void ChangeParticipants(ObservableCollection<User> newParticipants)
		{
			if (newParticipants == null)
				return;

			var oldParticipants = new ObservableCollection<User>(Participants);
			Participants = newParticipants;
			NeedRefreshOverflow?.Invoke(null, EventArgs.Empty);

			bool participantsChanged = false;
			var removeUsers = new List<User>();
			var addUsers = new List<User>();
			await Task.Run(async () => {
				foreach (var oldParticipant in oldParticipants)
				{
					if (!newParticipants.Any(p => p.Id == oldParticipant.Id))
					{
						removeUsers.Add(oldParticipant);
						participantsChanged = true;
					}
				}
				foreach (var newParticipant in newParticipants)
				{
					if (!oldParticipants.Any(p => p.Id == newParticipant.Id))
					{
						addUsers.Add(newParticipant);
						participantsChanged = true;
					}
				}
			});

			if (participantsChanged)
			{
				var result = await CaseRepository.ChangeMembers(Id, addUsers, removeUsers);
				if (result.Success)
				{
					// On success, the stored participant list is rebuilt entirely from the new
					// collection rather than patched.
					_realm.Write(() =>
					{
						var caseDetails = _realm.Find<CaseDetails>(Id);
						if (caseDetails != null)
						{
							caseDetails.Participants.Clear();
							foreach (var participant in newParticipants)
							{
								caseDetails.Participants.Add(new SimpleParticipant(participant.Id, participant.Name));
							}
						}
					});
				}
				else
				{
					// Restores the copy taken before the swap, not the original collection
					// instance.
					Participants = oldParticipants;
					NeedRefreshOverflow?.Invoke(null, EventArgs.Empty);
					ApplicationBase.Current.ShowToast(Resources.ErrorWhileChangingParticipToCase);
				}
			}
		}

		#endregion

		#region Методы работы с подзадачами

		/// <summary>
		/// Expects the CaseDetails for Id to exist in Realm. The new TaskInfo is inserted at the
		/// front of its task list, and Subtasks is rebuilt from that list inside the same write. No
		/// server call is made here.
		/// </summary>
		public void AddTask(AddTaskViewModel vm)
		{
			var vmSubtask = new SubtaskViewModel(vm);
			var result = vm.ToTaskInfo();
			vmSubtask.AllInfo = result;
			_realm.Write(() =>
			{
				var originalCase = _realm.Find<CaseDetails>(Id);
				var list = originalCase.Tasks;
				list.Insert(0, result);
				fillSubtasks(list);
			});
		}

		/// <summary>
		/// Removes the task from the case's list, and also deletes every TaskInfo object with that
		/// Id from Realm before rebuilding Subtasks.
		/// </summary>
		public void DeleteTask(int deleteTaskId)
		{
			_realm.Write(() =>
			{
				var originalCase = _realm.Find<CaseDetails>(Id);
				var list = originalCase.Tasks;

				var deleteTask = list.FirstOrDefault(i => i.Id == deleteTaskId);
				if (deleteTask != null)
					list.Remove(deleteTask);

				var deleteTasks = _realm.All<TaskInfo>().Where(i => i.Id == deleteTaskId);
				_realm.RemoveRange(deleteTasks);

				fillSubtasks(list);
			});
		}

		/// <summary>
		/// Applies an edit locally only. The performer becomes the EXECUTOR and each co-executor a
		/// COEXECUTOR. The matching SubtaskViewModel, if shown, is updated in place, and every
		/// TaskInfo and TaskDetails with that Id gets the same values.
		/// </summary>
		public void UpdateTask(EditTaskViewModel editVM)
		{
			var executors = new ObservableCollection<Executor>();
			executors.Add(new Executor(editVM.Performer) { Role = "EXECUTOR" });
			foreach (var coexec in editVM.CoExecutors)
			{
				executors.Add(new Executor(coexec) { Role = "COEXECUTOR" });
			}

			var vm_subtask = (SubtaskViewModel)Subtasks.FirstOrDefault(d => d is SubtaskViewModel sVM && sVM.Id == editVM.Id);
			if (vm_subtask != null)
			{
				vm_subtask.DatePlan = editVM.DatePlan;
				vm_subtask.ResolutionText = editVM.ResolutionText;
				vm_subtask.ShortInfo = editVM.ResolutionDescription;
				vm_subtask.Requisites = editVM.Requisites;
				vm_subtask.DocType = editVM.DocType;
				vm_subtask.Status = editVM.Status;
				vm_subtask.DateFact = editVM.DateFact;
				vm_subtask.Performer = editVM.Performer;
				vm_subtask.CoExecutors = editVM.CoExecutors;
				vm_subtask.Observers = editVM.Observers;
				vm_subtask.Executors = executors;
			}

			var participants = ParticipantHelper.GetParticipants(editVM.CoExecutors, editVM.Observers);
			_realm.Write(() =>
			{
				var tasks = _realm.All<TaskInfo>().Where(t => t.Id == editVM.Id);
				foreach (var task in tasks)
				{
					task.DatePlanOffset = editVM.DatePlan;
					task.Name = editVM.ResolutionText;
					task.DocText = editVM.ResolutionDescription;
					task.Caption = editVM.Requisites;
					task.DocType = editVM.DocType;
					// Participants are replaced rather than merged. The list comes from the
					// co-executors and observers via ParticipantHelper.
					task.Participants.Clear();
					foreach (var participant in participants)
					{
						task.Participants.Add(participant);
					}
					task.Status = editVM.Status;
					task.DateFact = editVM.DateFact;
					task.PerformerId = editVM.Performer.Id;
					task.Performer = editVM.Performer.Name;
				}
				var taskDetails = _realm.All<TaskDetails>().Where(t => t.Id == editVM.Id);
				foreach (var task in taskDetails)
				{
					task.DatePlanOffset = editVM.DatePlan;
					task.Name = editVM.ResolutionText;
					task.DocText = editVM.ResolutionDescription;
					task.Caption = editVM.Requisites;
					task.DocType = editVM.DocType;
					task.Participants.Clear();
					foreach (var participant in participants)
					{
						task.Participants.Add(participant);
					}
					task.Status = editVM.Status;
					task.DateFact = editVM.DateFact;
					task.Performer = editVM.Performer.Name;
					task.PerformerId = editVM.Performer.Id;
				}
			});
		}

		#endregion

		#region Методы работы с комментариями

		/// <summary>
		/// Empty text is ignored. The input is cleared and the comment shown at once with the
		/// current user and local time. It is stored in Realm only after the server accepts it;
		/// otherwise it is removed with a toast.
		/// </summary>
		public async void AddComment()
		{
			if (string.IsNullOrEmpty(MessageText))
				return;

			var message = MessageText;
			MessageText = string.Empty;
			var comment = new Comment
			{
				UserName = Settings.CurrentUser.Name,
				UserId = Settings.CurrentUser.Id,
				Date = DateTime.Now,
				Message = message,
				IsAgree = ""
			};
			var commentVM = new CommentViewModel(comment);
			Comments.Add(commentVM);
			CommentAdded?.Invoke(null, new EventArgs());

			var sourceKey = new CaseKey(Id);

			var result = await CommentRepository.AddComment(sourceKey, message);

			if (result.Success)
			{
				_realm.Write(() =>
				{
					var originalCaseDetails = _realm.Find<CaseDetails>(Id);
					originalCaseDetails?.Comments.Add(comment);
				});
			}
			else
			{
				ApplicationBase.Current.ShowToast(Resources.CantAddComment);
				Comments.Remove(commentVM);
			}
		}

		#endregion

		#region Методы работы с вложениями

		public async Task<string> OpenAttachment(AttachmentViewModel attachmentModel)
		{
			var result = await openAttachment(attachmentModel);
			return result;
		}

		/// <summary>
		/// Returns the local path straight away if the file was already downloaded. Otherwise it
		/// asks the server to export the file, and returns null when the export has no result, an
		/// Id of 0 or less, or no file name.
		/// </summary>
		private async Task<string> openAttachment(AttachmentViewModel attachmentModel)
		{
			if (!string.IsNullOrEmpty(attachmentModel.LocalFilePath))
				return attachmentModel.LocalFilePath;

			attachmentModel.IsLoading = true;
			GetAttachmentResult exportResult;
			var sourceKey = new CaseKey(Id);
			exportResult = await AttachmentRepository.GetAttachmentFile(sourceKey, attachmentModel.Id, attachmentModel.Ndor);

			if (exportResult == null || exportResult.Id <= 0 || string.IsNullOrEmpty(exportResult.FileName))
				return null;

			// The server's Id, PDF flag and temporary name are stored on the model before
			// downloading, because loadAttachment builds the URL from TempName.
			attachmentModel.Id = exportResult.Id;
			attachmentModel.HasPdf = exportResult.HasPdfCopy;
			attachmentModel.TempName = exportResult.FileName;

			var r = await loadAttachment(attachmentModel);
			attachmentModel.IsLoading = false;
			return r;
		}

		/// <summary>
		/// Downloads TempName into the temp folder. The same path is assigned to both LocalFilePath
		/// and LocalPdfFilePath.
		/// </summary>
		private async Task<string> loadAttachment(AttachmentViewModel attachmentModel)
		{
			var tempFolderPath = await DependencyService.Get<IFileSystemHelper>().GetTempFolderPath();
			var result = await FileDownloader.DownloadFile(
				tempFolderPath,
				attachmentModel.TempName,
				attachmentModel.TempName.GetFileUrl());
			attachmentModel.LocalFilePath = attachmentModel.LocalPdfFilePath = result;
			return attachmentModel.LocalFilePath;
		}

		/// <summary>
		/// Same download as loadAttachment, but it sets only LocalFilePath and logs start and end.
		/// It expects TempName to be set already.
		/// </summary>
		public async Task<string> LoadAttachment(AttachmentViewModel attachmentModel)
		{
			LogHelper.WriteToLog("LoadAttachment", "Start");
			var tempFolderPath = await DependencyService.Get<IFileSystemHelper>().GetTempFolderPath();
			LogHelper.WriteToLog("LoadAttachment Original", "Start");
			var r = await FileDownloader.DownloadFile(
				tempFolderPath,
				attachmentModel.TempName,
				attachmentModel.TempName.GetFileUrl());
			LogHelper.WriteToLog("LoadAttachment Original", "End");
			attachmentModel.LocalFilePath = r;
			LogHelper.WriteToLog("LoadAttachment", "End");
			return r;
		}

		/// <summary>
		/// Writes the picked bytes to a temp file, then hands the path to the string overload. The
		/// next method does the same for the other picker library's FileData.
		/// </summary>
		public async void AddAttachment(Plugin.CustomFilePicker.Abstractions.FileData file)
		{
			var fileName = file.FileName;
			var bytes = file.DataArray;

			var tempFolderPath = await DependencyService.Get<IFileSystemHelper>().GetTempFolderPath();
			var createdFilePath = await FileHelper.Create(fileName, bytes, tempFolderPath);

			AddAttachment(createdFilePath);
		}

		public async void AddAttachment(Plugin.FilePicker.Abstractions.FileData file)
		{
			var fileName = file.FileName;
			var bytes = file.DataArray;

			var tempFolderPath = await DependencyService.Get<IFileSystemHelper>().GetTempFolderPath();
			var createdFilePath = await FileHelper.Create(fileName, bytes, tempFolderPath);

			AddAttachment(createdFilePath);
		}

		/// <summary>
		/// Shows the attachment at once with IsLoading set, and stores the extension without its
		/// dot. It uploads the file, then registers it on the case.
		/// </summary>
		public async void AddAttachment(string filePath)
		{
			var attachmentViewModel = new AttachmentViewModel
			{
				FileExt = Path.GetExtension(filePath).Replace(".", string.Empty),
				FileName = Path.GetFileName(filePath),
				LocalFilePath = filePath,
				IsLoading = true
			};

			Attachments.Add(attachmentViewModel);
			HasAttachments = true;

			await attachmentViewModel.UploadFileOnServer();

			var sourceKey = new CaseKey(Id);
			var result = await AttachmentRepository.AddAttachment(sourceKey, attachmentViewModel.FileName, attachmentViewModel.TempName);

			attachmentViewModel.IsLoading = false;

			if (result.Success)
			{
				// A positive Id from the server is adopted directly. Otherwise the details are
				// fetched again and the attachment list is rebuilt from them.
				if (result.Id > 0)
				{
					attachmentViewModel.Id = result.Id;
					attachmentViewModel.IsMy = true;
				}
				else
				{
					var caseDetails = await GetCaseDetails(CancellationToken.None);
					fillAttachments(caseDetails?.Attachments);
				}

				AttachmentAdded?.Invoke(null, EventArgs.Empty);

				_realm.Write(() =>
				{
					var originalCaseDetails = _realm.Find<CaseDetails>(Id);
					originalCaseDetails?.Attachments.Add(attachmentViewModel.ToAttachment());
					// When this is the only attachment shown, every TaskInfo whose Id equals the
					// case Id gets HasOrig set to 1.
					if (Attachments.Count == 1)
					{
						var originalSubtasks = _realm.All<TaskInfo>().Where(t => t.Id == Id);
						foreach (var subtask in originalSubtasks)
						{
							subtask.HasOrig = 1;
						}
					}
				});
			}
			else
			{
				// Prefers the server's error text, falling back to the generic resource. The
				// optimistic entry is removed and HasAttachments recomputed.
				var error = string.IsNullOrEmpty(result.ErrorMessage) ? Resources.ErrorWhileAddingAttachment : result.ErrorMessage;

				ApplicationBase.Current.ShowToast(error);
				Attachments.Remove(attachmentViewModel);
				HasAttachments = Attachments.Count > 0;
			}
		}

		/// <summary>
		/// Removes the attachment from the view first. On success it deletes the first stored
		/// attachment matching both Id and FileName. On failure it re-adds it at the end of the
		/// list.
		/// </summary>
		public async void RemoveAttachment(AttachmentViewModel attachmentVM)
		{
			Attachments.Remove(attachmentVM);
			HasAttachments = Attachments.Count > 0;
			var result = await AttachmentRepository.DeleteAttachment(new CaseKey(Id), attachmentVM.Ndor, attachmentVM.Id);
			if (result.Success)
			{
				_realm.Write(() =>
				{
					var originalCaseDetails = _realm.Find<CaseDetails>(Id);
					if (originalCaseDetails != null)
					{
						var foundIndex = -1;
						for (var i = 0; i < originalCaseDetails.Attachments.Count; i++)
						{
							if (originalCaseDetails.Attachments[i].Id == attachmentVM.Id
								&& originalCaseDetails.Attachments[i].FileName == attachmentVM.FileName)
							{
								foundIndex = i;
								break;
							}
						}
						if (foundIndex >= 0)
						{
							originalCaseDetails.Attachments.RemoveAt(foundIndex);
						}
					}
				});
			}
			else
			{
				var error = string.IsNullOrEmpty(result.ErrorMessage) ? Resources.ErrorWhileDeletingAttachment : result.ErrorMessage;

				ApplicationBase.Current.ShowToast(error);

				Attachments.Add(attachmentVM);
				HasAttachments = Attachments.Count > 0;
			}
		}

		#endregion
	}
}
