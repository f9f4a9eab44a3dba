/*
 * Holds the state of one task being viewed or edited and carries every action the task screen can
 * take on it. Data comes in from a list item (Fill), from the local Realm cache (FillSavedDetails)
 * or from the server (LoadDetails), which also refreshes the cache. While a fill runs,
 * _fillingData is true and Save returns at once; each fill ends by clearing IsChanged so loaded
 * values do not count as edits. After an edit, comment, attachment, delete or subtask call
 * succeeds on the server, the matching TaskDetails or TaskInfo rows in Realm are updated too, so
 * the cached copy follows the server.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Acr.UserDialogs;
using Plugin.CustomFilePicker.Abstractions;
using FormioEngineStandard.Model;
using Newtonsoft.Json;

using Common.CoreStandard;
using Common.CoreStandard.Tools;
using Common.CoreStandard.Model;
using Common.CoreStandard.ViewModel;
using Common.CoreStandard.Helpers;
using Common.CoreStandard.Converters;

using SmartManager.Repository;
using SmartManager.Model;
using SmartManager.Model.Result;
using SmartManager.Model.TaskKey;
using SmartManager.Model.ForceBpmTaskKey;
using SmartManager.Helpers;
using SmartManager.Interfaces;
using Realms;
using EUSignStandardCommon;
using SmartManager.Properties;
using Settings = SmartManager.Helpers.Settings;

namespace SmartManager.ViewModel
{
    /// <summary>
    /// Setters of Performer, CoExecutors, Observers, ResolutionText, ResolutionDescription and
    /// DatePlan set IsChanged only when SetPropertyChanged reports a real change. The other
    /// bindable properties do not affect it.
    /// </summary>
    public class EditTaskViewModel : TaskViewModelBase
    {
        /// <summary>
        /// TaskChanged is raised after a successful Save. TaskDeleted carries the task Id and is
        /// raised only after the server confirmed the delete.
        /// </summary>
        public event EventHandler<EventArgs> TaskChanged;
        public event EventHandler<EventArg<int>> TaskDeleted;

        /// <summary>
        /// CommentAdded is raised as soon as the comment is shown locally, before the server
        /// replies. AttachmentAdded is raised only after the server accepted the file.
        /// StatusChanged is raised with a null sender by Fill and fillDocumentDetails.
        /// </summary>
        public event EventHandler<EventArgs> CommentAdded;
        public event EventHandler<EventArgs> AttachmentAdded;
        public event EventHandler<EventArg<string>> StatusChanged;

        #region Fields

        /// <summary>
        /// True while a fill method copies data into the properties. Save returns immediately while
        /// it is set, and the fills reset IsChanged when they clear it.
        /// </summary>
        bool _fillingData;
        /// <summary>
        /// Realm instance taken once in the constructor. All cache reads go through it, and all
        /// cache writes go through _realm.Write transactions.
        /// </summary>
        Realms.Realm _realm;
        User _performer;
        bool _isAgree;
        string _performerColor;
        ObservableCollection<User> _coExecutors = new ObservableCollection<User>();
        ObservableCollection<User> _observers = new ObservableCollection<User>();
        AttachmentViewModel _currentAttachment;
        string _resolutionText;
        string _resolutionDescription;
        DateTime _datePlan;
        string _messageText;
        HtmlWebViewSource _htmlDescriptionSource;
        bool _hasHtmlDescription;

        /// <summary>
        /// Starts at -1.
        /// </summary>
        public int ResponsibleResolutionId = -1;

        bool _isMy;

        string _relArso;
        string _relKeyValue;
        string _relKidCopy;

        /// <summary>
        /// Set to true in the constructor. The public attachment methods set it to true while they
        /// work and back to false when they finish.
        /// </summary>
        bool _attachmentLoadingRunning;
        bool _isRelated;
        ObservableCollectionFast<DetailViewModel> _subTasks = new ObservableCollectionFast<DetailViewModel>();
        string _nextButtonText;
        string _previousButtonText;

        public bool HasResponsible;
        bool _allowEdit;
        bool _isDocSubTask;
        bool _hasNewComments;

        /// <summary>
        /// Copied from the details in fillDocumentDetailsViewModel and sent to the server by
        /// UpdateTask.
        /// </summary>
        int _priority;
        /// <summary>
        /// Built from the comma-separated DlpSignDocTypes string of the details. ApproveDocument
        /// uses it to decide which attachments must be signed.
        /// </summary>
        List<string> _dlpSignDocTypes;

        /// <summary>
        /// Taken from the application's main color when the view model is built.
        /// </summary>
        Color _buttonsColor = ApplicationBase.Current.MainAppColor;

        /// <summary>
        /// Token source of the save in progress. Each Save cancels the previous source, so only the
        /// newest save applies its result locally.
        /// </summary>
        CancellationTokenSource _saveCancelSource;

        #endregion

        /// <summary>
        /// Loads every cached UserInfo, sorted by Name, into AllUsers. All later lookups of
        /// performers, participants and comment authors by Id search this list, so a user missing
        /// from the cache resolves to null.
        /// </summary>
        public EditTaskViewModel()
        {
            _realm = RealmHelper.GetInstance();

            // ToList materializes the Realm query first, so OrderBy sorts in memory and not inside
            // Realm.
            var allUsers = _realm.All<Model.UserInfo>().ToList().OrderBy(i => i.Name);
            AllUsers.Reset(allUsers.Select(info => info.ToUser()).ToList());

            Performers = new ObservableCollectionFast<ResolutionPerformerViewModel>();

            ButtonText = Resources.Add;

            Title = string.Empty;

            AttachmentLoadingRunning = true;
        }

        /// <summary>
        /// Set by the tracked setters. Reset to false at the end of every fill and after a
        /// successful Save.
        /// </summary>
        public bool IsChanged { get; private set; }

        #region Bind Properties

        public override User Performer
        {
            get
            {
                return _performer;
            }
            set
            {
                // The derived color, name and photo are reassigned on every set, even when the
                // performer did not change; a null performer clears all three.
                var changed = SetPropertyChanged(ref _performer, value);
                PerformerColor = value?.Color;
                PerformerName = value?.Name;
                PerformerPhoto = value?.PhotoUrl;

                if (changed)
                    IsChanged = true;
            }
        }

        public bool IsAgree
        {
            get
            {
                return _isAgree;
            }
            set
            {
                SetPropertyChanged(ref _isAgree, value);
            }
        }

        public string PerformerColor
        {
            get
            {
                return _performerColor;
            }
            set
            {
                SetPropertyChanged(ref _performerColor, value);
            }
        }

        public override ObservableCollection<User> CoExecutors
        {
            get
            {
                return _coExecutors;
            }
            set
            {
                // Only replacing the whole collection marks the task as changed. Clearing or
                // adding to the existing collection, as fillParticipants does, raises no
                // IsChanged.
                var changed = SetPropertyChanged(ref _coExecutors, value);

                if (changed)
                    IsChanged = true;
            }
        }

        public override ObservableCollection<User> Observers
        {
            get
            {
                return _observers;
            }
            set
            {
                var changed = SetPropertyChanged(ref _observers, value);

                if (changed)
                    IsChanged = true;
            }
        }

        public AttachmentViewModel CurrentAttachment
        {
            get
            {
                return _currentAttachment;
            }
            set
            {
                SetPropertyChanged(ref _currentAttachment, value);
            }
        }

        public override string ResolutionText
        {
            get
            {
                return _resolutionText;
            }
            set
            {
                var changed = SetPropertyChanged(ref _resolutionText, value);
                if (changed)
                    IsChanged = true;
            }
        }

        public override string ResolutionDescription
        {
            get
            {
                return _resolutionDescription;
            }
            set
            {
                var changed = SetPropertyChanged(ref _resolutionDescription, value);
                if (changed)
                    IsChanged = true;
            }
        }

        public override DateTime DatePlan
        {
            get
            {
                return _datePlan;
            }
            set
            {
                var changed = SetPropertyChanged(ref _datePlan, value);

                if (changed)
                    IsChanged = true;
            }
        }

        public string MessageText
        {
            get
            {
                return _messageText;
            }
            set
            {
                SetPropertyChanged(ref _messageText, value);
            }
        }

        public HtmlWebViewSource HtmlDescriptionSource
        {
            get
            {
                return _htmlDescriptionSource;
            }
            set
            {
                SetPropertyChanged(ref _htmlDescriptionSource, value);
                // Html is read from value, so value must be non-null; every caller in this class
                // passes a new HtmlWebViewSource. An empty or null Html hides the description.
                HasHtmlDescription = !string.IsNullOrEmpty(value.Html);
            }
        }

        public bool HasHtmlDescription
        {
            get
            {
                return _hasHtmlDescription;
            }
            set
            {
                SetPropertyChanged(ref _hasHtmlDescription, value);
            }
        }

        public bool IsMy
        {
            get
            {
                return _isMy;
            }
            set
            {
                SetPropertyChanged(ref _isMy, value);
            }
        }

        public string RelArso
        {
            get
            {
                return _relArso;
            }
            set
            {
                SetPropertyChanged(ref _relArso, value);
            }
        }

        public string RelKeyValue
        {
            get
            {
                return _relKeyValue;
            }
            set
            {
                SetPropertyChanged(ref _relKeyValue, value);
            }
        }

        public string RelKidCopy
        {
            get
            {
                return _relKidCopy;
            }
            set
            {
                SetPropertyChanged(ref _relKidCopy, value);
            }
        }

        public bool AttachmentLoadingRunning
        {
            get
            {
                return _attachmentLoadingRunning;
            }
            set
            {
                SetPropertyChanged(ref _attachmentLoadingRunning, value);
            }
        }

        public bool IsRelated
        {
            get
            {
                return _isRelated;
            }
            set
            {
                SetPropertyChanged(ref _isRelated, value);
            }
        }

        /// <summary>
        /// A star-sized row only for a generated task that is not related; otherwise a zero-height
        /// absolute row. It is computed on each read and raises no change notification of its own.
        /// </summary>
        public GridLength ActionButtonsHeight
        {
            get
            {
                return (!IsRelated && IsGenerate) ? new GridLength(1, GridUnitType.Star) : new GridLength(0, GridUnitType.Absolute);
            }
        }

        public ICommand DeleteCommand { get; set; }

        public ObservableCollectionFast<DetailViewModel> Subtasks
        {
            get
            {
                return _subTasks;
            }
            set
            {
                SetPropertyChanged(ref _subTasks, value);
            }
        }

        public string NextButtonText
        {
            get
            {
                return _nextButtonText;
            }
            set
            {
                SetPropertyChanged(ref _nextButtonText, value);
            }
        }

        public string PreviousButtonText
        {
            get
            {
                return _previousButtonText;
            }
            set
            {
                SetPropertyChanged(ref _previousButtonText, value);
            }
        }

        public string ApproveImage
        {
            get
            {
                // Non-generated tasks show the green tick; generated tasks show the other icon.
                return !IsGenerate ? "ok_green.png" : "succeed.png";
            }
        }

        public bool AllowEdit
        {
            get
            {
                return _allowEdit;
            }
            set
            {
                SetPropertyChanged(ref _allowEdit, value);
            }
        }

        public bool IsDocSubTask
        {
            get
            {
                return _isDocSubTask;
            }
            set
            {
                SetPropertyChanged(ref _isDocSubTask, value);
            }
        }

        public bool HasNewComments
        {
            get
            {
                return _hasNewComments;
            }
            set
            {
                SetPropertyChanged(ref _hasNewComments, value);
            }
        }

        public int Priority
        {
            get
            {
                return _priority;
            }
            set
            {
                SetPropertyChanged(ref _priority, value);
            }
        }

        public List<string> DlpSignDocTypes
        {
            get
            {
                return _dlpSignDocTypes;
            }
            set
            {
                SetPropertyChanged(ref _dlpSignDocTypes, value);
            }
        }

        public Color ButtonsColor
        {
            get
            {
                return _buttonsColor;
            }
            set
            {
                SetPropertyChanged(ref _buttonsColor, value);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Copies the list-level fields from docVM and then overlays the cached TaskDetails with
        /// the same Id, if one exists. If none is cached, only the docVM values remain. The setters
        /// below mark IsChanged, so it is reset at the end.
        /// </summary>
        public void Fill(DocumentViewModel docVM)
        {
            _fillingData = true;

            Id = docVM.Id;
            // The current task Id is stored in the global settings as well as on this view model.
            Settings.CurrentTaskId = docVM.Id;
            Arso = docVM.Arso;
            KeyValue = docVM.KeyValue;
            KidCopy = docVM.KidCopy;
            ResolutionText = docVM.ResolutionText;
            Name = docVM.Name;
            ShortInfo = docVM.ShortInfo;

            Status = docVM.Status;
            // Lookup runs only when AllUsers is loaded. FirstOrDefault gives null when
            // docVM.PerformerId is not among the cached users.
            if (AllUsers != null && AllUsers.Count > 0)
                Performer = AllUsers.FirstOrDefault(u => u.Id == docVM.PerformerId);
            IsMy = docVM.IsMy;

            HasSignature = docVM.HasSignature;
            NeedInitiatorSignature = docVM.NeedInitiatorSignature;

            DatePlan = docVM.ResolutionDate;
            DateFact = docVM.DateFact;
            
            // Only tasks with no Arso take their description from ShortInfo; document tasks keep
            // the previous description.
            if (string.IsNullOrEmpty(docVM.Arso))
                ResolutionDescription = docVM.ShortInfo;

            IsGenerate = docVM.IsGenerate;

            IsIndependentTask = docVM.IsIndependentTask;

            HtmlDescriptionSource = new HtmlWebViewSource() { Html = docVM.HtmlDescription };

            // Author is the declarer when one is set, otherwise the person who added the task. The
            // photo becomes empty only when both the declarer photo and the declarer are empty.
            AuthorFio = string.IsNullOrEmpty(docVM.Declarer) ? docVM.AddedFio : docVM.Declarer;
            AuthorPhoto = string.IsNullOrEmpty(docVM.DeclarerPhoto) && string.IsNullOrEmpty(docVM.Declarer) ? string.Empty : docVM.DeclarerPhoto;

            // Editing is allowed when the current user is the declarer, or the adder when no
            // declarer is set. This reads the view model's own DeclarerId and AddedId, which
            // fillDocumentDetailsViewModel sets from the cached details and then checks again.
            AllowEdit = (string.IsNullOrEmpty(DeclarerId) ? AddedId : DeclarerId) == Settings.CurrentUser.Id;

            StatusChanged?.Invoke(null, new EventArg<string>(docVM.Status));

            // Find looks up the primary key and gives null when the task is not cached. In that
            // case fillDocumentDetailsViewModel returns at once.
            var details = _realm.Find<TaskDetails>(Id);
            fillDocumentDetailsViewModel(details);

            // fillDocumentDetailsViewModel already clears the flag when it ran. Clearing it here
            // also covers the case where no details were cached.
            _fillingData = false;
            IsChanged = false;
        }
        
        /// <summary>
        /// Fills from the cache only. When nothing is cached under this Id, only Id changes.
        /// </summary>
        public void FillSavedDetails(int id)
        {
            Id = id;
            var details = _realm.Find<Model.TaskDetails>(Id);
            fillDocumentDetails(details);
        }

        /// <summary>
        /// Finds the first cached TaskDetails whose Arso, KeyValue and KidCopy all match. If there
        /// is no match, only the three key fields change.
        /// </summary>
        public void FillSavedDetails(string arso, string keyValue, string kidCopy)
        {
            Arso = arso;
            KeyValue = keyValue;
            KidCopy = kidCopy;
            var details = _realm.All<Model.TaskDetails>().Where(d => (d.Arso == Arso && d.KeyValue == KeyValue && d.KidCopy == KidCopy)).FirstOrDefault();
            fillDocumentDetails(details);
        }

        /// <summary>
        /// Sends two requests in sequence. EditTask sends the text, date, description and
        /// participants, and UpdateTask sends the comma-joined performers and the remaining fields.
        /// Only the first request gets the cancellation token. The returned bool comes from
        /// EditTask's string alone, read by Convert.ToBoolean: "True" gives true, null gives false,
        /// and any other text throws FormatException.
        /// </summary>
        public async Task<bool> SaveResolutionNewScheme(CancellationToken ct)
        {
            string successString = await TaskRepository.EditTask(Id, Performer.Id, ResolutionText,
                                                                 DatePlan, ResolutionDescription, getParticipants(), ct);
            var result1 = await UpdateTask();
            if (result1.AttachmentId > 0)
            {
                // A positive AttachmentId from UpdateTask starts the signature check for the task.
                // Its result is not used.
                var _result = await SignHelper.CheckAndSignTask(Id);
            }
            return Convert.ToBoolean(successString);
        }

        /// <summary>
        /// Does nothing while data is being filled or the network is unreachable. A newer call
        /// cancels the pending one. Exceptions other than cancellation reach the caller.
        /// </summary>
        public async Task Save()
        {
            if (_fillingData || !ApplicationBase.IsNetworkReachable)
                return;

            // After its await returns, the older call throws at ThrowIfCancellationRequested and
            // skips its event and cache write. The server requests of both calls may still have
            // been sent.
            _saveCancelSource?.Cancel();
            _saveCancelSource = new CancellationTokenSource();

            var token = _saveCancelSource.Token;

            try
            {

                var result = await SaveResolutionNewScheme(token);

                token.ThrowIfCancellationRequested();
                
                
                if (result)
                {
                    IsChanged = false;
                    TaskChanged?.Invoke(this, new EventArgs());
                    // Mirrors the saved values into the cached TaskDetails, replacing its
                    // participants with the current co-executors and observers. This happens only
                    // when the task is cached.
                    _realm.Write(() =>
                    {
                        var task = _realm.Find<TaskDetails>(Id);
                        if (task != null)
                        {
                            task.Name = ResolutionText;
                            task.Performer = Performer.Name;
                            task.PerformerId = Performer.Id;
                            task.DocText = ResolutionDescription;
                            task.Participants.Clear();
                            var participants = getParticipants();
                            foreach (var participant in participants)
                            {
                                task.Participants.Add(participant);
                            }
                        }
                    });
                }
                else
                    ApplicationBase.Current.ShowToast(Resources.ErrorWhileSavingTask, ToastPosition.Bottom);


                // Disposed only on this path. In the cancelled path the field already holds the
                // newer call's source, and disposing it there would break that call.
                _saveCancelSource?.Dispose();
                _saveCancelSource = null;


            }
            catch (OperationCanceledException)
            {

            }
        }

        /// <summary>
        /// Sends resolutionText as both the text and the description, with no participants. Same
        /// Convert.ToBoolean reading as SaveResolutionNewScheme.
        /// </summary>
        async Task<bool> EditResolution(int id, DateTime planDate, string performerId, string resolutionText)
        {
            var editResult = await TaskRepository.EditTask(id, performerId, resolutionText, planDate, resolutionText);
            return Convert.ToBoolean(editResult);
        }

        public async Task<Dictionary<string, object>> TaskSignCheck()
        {
            var result = await TaskRepository.TaskSignCheck(Id);
            return result;
        }

        /// <summary>
        /// Builds the performers string with the main performer first, e.g. performer 12 with
        /// co-executors 34 and 56 gives "12,34,56". Performer and ParentTask must be non-null.
        /// DatePlan is sent in two parameter positions.
        /// </summary>
        public async Task<TaskResult> UpdateTask()
        {
            
            var performers = Performer.Id;
            foreach(var exec in CoExecutors)
            {
                performers += ("," + exec.Id);   
            }
            
            var result = await TaskRepository.UpdateTask(performers, Id, ResolutionText, DatePlan,
                                                         ResolutionDescription, NeedApprove, NeedComment,
                                                         ParentTask.Id, Priority, DatePlan,
                                                         getParticipants(), AddedId);
            return result;
        }

        /// <summary>
        /// Linear search that returns the first view model whose Id matches exactly, or null.
        /// </summary>
        public ResolutionPerformerViewModel GetPerformerById(IEnumerable<ResolutionPerformerViewModel> performers, string id)
        {
            foreach (ResolutionPerformerViewModel vm in performers)
            {
                if (vm.Id == id)
                    return vm;
            }
            return null;
        }

        /// <summary>
        /// The server is called first. Only on success is the cached TaskDetails removed and
        /// TaskDeleted raised; on failure the cache is untouched and the result is returned as is.
        /// </summary>
        public async Task<ResultBase> DeleteTask()
        {
            var result = await TaskRepository.DeleteTask(Id);
            if (result.Success)
            {
                _realm.Write(() =>
                {
                    var task = _realm.Find<TaskDetails>(Id);
                    if (task != null)
                    {
                        _realm.Remove(task);
                    }
                });

                TaskDeleted?.Invoke(this, new EventArg<int>(Id));
            }
            return result;
        }

        /// <summary>
        /// Builds the participant list from the current CoExecutors and Observers collections each
        /// time it is called.
        /// </summary>
        List<Participant> getParticipants()
        {
            var participants = ParticipantHelper.GetParticipants(CoExecutors, Observers);

            return participants;
        }

        /// <summary>
        /// Skips when another busy operation is running, instead of waiting for it. A null result
        /// (offline or empty response) leaves the current state unchanged.
        /// </summary>
        public async Task LoadDetails()
        {
            if (IsBusy)
                return;
            using (new Busy(this))
            {

                var details = await GetDocumentDetails();
                fillDocumentDetails(details);

                // Opening an unread task asks the application to refresh its folders.
                if (IsNotRead)
                    MessagingCenter.Send(ApplicationBase.Current, "RefreshFoldersAsyncAction");
            }
        }

        /// <summary>
        /// Gets the task from the server, saves it in the cache and returns it. Returns null when
        /// offline, or when the reply is empty or has no NAME. A positive Id is used as the key;
        /// otherwise the Arso, KeyValue and KidCopy triple is used.
        /// </summary>
        protected async Task<TaskDetails> GetDocumentDetails()
        {
            if (!ApplicationBase.IsNetworkReachable)
                return null;

            Dictionary<string, object> details;

            if (Id > 0)
                details = await DocumentRepository.GetDocumentDetails(Id);
            else
                details = await DocumentRepository.GetDocumentDetails(Arso, KeyValue, KidCopy);

            if (details == null || details.Count == 0 || !details.ContainsKey("NAME"))
                return null;

            // Each missing DOC_ key is copied from its alternative so both reply shapes map onto
            // the same TaskDetails fields. The alternative must then be present, or the indexer
            // throws KeyNotFoundException.
            if (!details.ContainsKey("DOC_CAPTION"))
                details.Add("DOC_CAPTION", details["NAME"]);

            if (!details.ContainsKey("DOC_TEXT"))
                details.Add("DOC_TEXT", details["DESCRIPT"]);

            if (!details.ContainsKey("DOC_PLANDATE"))
                details.Add("DOC_PLANDATE", details["DATEPLAN"]);

            // PRIORITY must be a boxed long for this unboxing cast; e.g. 2 gives DOC_IMPORTANT
            // true and 0 gives false.
            if (!details.ContainsKey("DOC_IMPORTANT"))
                details.Add("DOC_IMPORTANT", (long)details["PRIORITY"] > 0);
            
            // Round-trips the dictionary through JSON to turn it into a TaskDetails. Dates are
            // written in the Microsoft JSON date format and read back through
            // JsonDateTimeConverter.
            var jsonSettings = new JsonSerializerSettings { DateFormatHandling = DateFormatHandling.MicrosoftDateFormat };
            string json = JsonConvert.SerializeObject(details, jsonSettings);
            var details2 = JsonConvert.DeserializeObject<TaskDetails>(json, new JsonDateTimeConverter());

            _realm.Write(() =>
            {
                // update: true replaces any cached copy with the same primary key.
                _realm.Add(details2, update: true);
            });

            return details2;
        }

        /// <summary>
        /// Used by Fill. Unlike fillDocumentDetails, it also sets IsAgree and Priority. It leaves
        /// ResolutionText, Performer and the author fields as Fill set them and raises no
        /// StatusChanged.
        /// </summary>
        void fillDocumentDetailsViewModel(TaskDetails details)
        {
            if (details == null)
                return;

            _fillingData = true;

            FillDocumentViewModel(details);

            RelArso = details.RelArso;
            RelKeyValue = details.RelKeyValue;
            RelKidCopy = details.RelKidCopy;
            // HtmlDescription has just been set from the details by FillDocumentViewModel.
            HtmlDescriptionSource = new HtmlWebViewSource() { Html = HtmlDescription };

            AllowEdit = (string.IsNullOrEmpty(DeclarerId) ? AddedId : DeclarerId) == Settings.CurrentUser.Id;

            setButtonText(details);
            IsAgree = details.IsAgree;
            HasNewComments = details.HasNewComments;
            Priority = details.Priority;

            // Attachments must be filled before fillExternalParams, which groups the current
            // Attachments under their business object keys.
            fillParticipants(details.Participants);
            fillAttachments(details);
            fillComments(details.Comments);
            fillSubTasks(details);
            fillDetailItems(details);
            fillExternalParams(details);
            fillDlpSignDocTypes(details);
            
            // The Case is replaced only when the cached case exists; otherwise the previous Case
            // stays.
            var case_ = _realm.Find<Case>(details.CaseId);
            if (case_ != null)
                Case = case_;

            _fillingData = false;
            IsChanged = false;
        }

        /// <summary>
        /// Applies cached or server details to every property, including performer and author, then
        /// raises StatusChanged with the new Status. A null argument leaves everything as it was.
        /// </summary>
        void fillDocumentDetails(TaskDetails details)
        {
            if (details == null)
                return;

            _fillingData = true;

            FillDocumentViewModel(details);

            RelArso = details.RelArso;
            RelKeyValue = details.RelKeyValue;
            RelKidCopy = details.RelKidCopy;

            StatusChanged?.Invoke(null, new EventArg<string>(Status));

            Settings.CurrentTaskId = details.Id;
            // For a document task (Arso set) whose name equals the document Name, the resolution
            // text is left empty so the document title is not shown as the resolution text.
            ResolutionText = !string.IsNullOrEmpty(Arso) && details.Name == Name ? string.Empty : details.Name;
            if (AllUsers != null && AllUsers.Count > 0)
                Performer = AllUsers.FirstOrDefault(u => u.Id == details.PerformerId);

            if (string.IsNullOrEmpty(details.Arso))
                ResolutionDescription = ShortInfo;

            HtmlDescriptionSource = new HtmlWebViewSource() { Html = HtmlDescription };
            AuthorFio = string.IsNullOrEmpty(Declarer) ? AddedFio : Declarer;
            AuthorPhoto = string.IsNullOrEmpty(DeclarerPhoto) && string.IsNullOrEmpty(Declarer) ? string.Empty : DeclarerPhoto;

            AllowEdit = (string.IsNullOrEmpty(DeclarerId) ? AddedId : DeclarerId) == Settings.CurrentUser.Id;
            HasNewComments = details.HasNewComments;

            setButtonText(details);
            fillParticipants(details.Participants);
            fillAttachments(details);
            fillComments(details.Comments);
            fillSubTasks(details);
            fillDetailItems(details);
            fillExternalParams(details);
            fillDlpSignDocTypes(details);

            var case_ = _realm.Find<Case>(details.CaseId);
            if (case_ != null)
                Case = case_;

            _fillingData = false;
            IsChanged = false;
        }

        /// <summary>
        /// Groups attachment types by BusinessObjectKey. Each type is appended to the list already
        /// stored for its key, or to a new list.
        /// </summary>
        void fillAttachmentsTypes(List<AttachmentType> attachmentsTypes)
        {
            foreach (var attType in attachmentsTypes)
            {
                if (!AttachmentsTypesByBusinessObjectKey.TryGetValue(attType.BusinessObjectKey, out var items))
                    items = new List<AttachmentType>();

                items.Add(attType);

                AttachmentsTypesByBusinessObjectKey[attType.BusinessObjectKey] = items;
            }
        }

        /// <summary>
        /// Agreement tasks always show the fixed Approve and Reject captions. Other tasks use the
        /// server's captions and fall back to the resource texts when these are empty.
        /// </summary>
        void setButtonText(TaskDetails details)
        {
            if (details.IsAgree)
            {
                NextButtonText = Resources.Approve;
                PreviousButtonText = Resources.Reject;
            }
            else
            {
                NextButtonText = string.IsNullOrEmpty(details.NextButtonText) ? Resources.NextButtonText : details.NextButtonText;
                PreviousButtonText = string.IsNullOrEmpty(details.PreviousButtonText) ? Resources.PreviousButtonText : details.PreviousButtonText;
            }
        }

        /// <summary>
        /// A null list leaves the current participants. Roles are compared case-sensitively with
        /// "COEXECUTOR" and "OBSERVER"; any other role is ignored. An exception is logged, and the
        /// users added before it are kept.
        /// </summary>
        void fillParticipants(IList<Participant> participants)
        {
            if (participants == null)
                return;

            CoExecutors.Clear();
            Observers.Clear();

            try
            {
                foreach (var p in participants)
                {
                    // Entries with no user id, or with an id that is not in AllUsers, are skipped.
                    if (!string.IsNullOrEmpty(p?.UserId))
                    {
                        if (p.Role == "COEXECUTOR")
                        {
                            var user = AllUsers.FirstOrDefault(u => u.Id == p.UserId);
                            if (user != null)
                                CoExecutors.Add(user);
                        }

                        if (p.Role == "OBSERVER")
                        {
                            var user = AllUsers.FirstOrDefault(u => u.Id == p.UserId);
                            if (user != null)
                                Observers.Add(user);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteToLog("fillParticipants", ex.Message, ex.StackTrace); 
            }

            // Set after the try block, so the flags match whatever was added even after a logged
            // failure.
            HasCoExecutors = CoExecutors.Count > 0;
            HasObservers = Observers.Count > 0;
        }

        /// <summary>
        /// Always clears first, so document subtasks end with no attachments.
        /// </summary>
        void fillAttachments(TaskDetails details)
        {
            Attachments.Clear();
            if (IsDocSubTask)
                return;

            foreach (var attach in details.Attachments ?? new List<Model.Attachment>())
                Attachments.Add(new AttachmentViewModel(attach));
            
            // The related document is set only when RelName is present; otherwise any earlier
            // RelatedDocument stays. Its FileName puts the type and the name on two lines, and
            // FileExt holds the whole RelName.
            if (!string.IsNullOrEmpty(details.RelName))
                RelatedDocument = new AttachmentViewModel()
                {
                    FileName = details.RelType + "\n" + details.RelName,
                    FileExt = details.RelName,
                    IsRelated = true
                };

            HasAttachments = Attachments.Count > 0;
        }

        /// <summary>
        /// async void, so the caller does not wait. The 50 ms delay lets the rest of the fill run
        /// first. Authors missing from AllUsers give a CommentViewModel with a null user.
        /// </summary>
        async void fillComments(IList<Comment> comments)
        {
            if (IsDocSubTask || comments == null)
            {
                Comments.Clear();
                return;
            }

            await Task.Delay(50);

            var comms = new List<CommentViewModel>();
            foreach (var comment in comments ?? new List<Comment>())
            {
                var user = AllUsers.FirstOrDefault(u => u.Id == comment.UserId);

                comms.Add(new CommentViewModel(comment, user));
            }

            Comments.Reset(comms);
        }

        /// <summary>
        /// Picks MyTasks when it has items, else ParentTasks for a generated task, else ChildTasks.
        /// E.g. a generated task with an empty MyTasks list shows its parent tasks. May return
        /// null.
        /// </summary>
        IList<Model.TaskInfo> getSubTasks(TaskDetails details)
        {
            var tasks = (details.MyTasks != null && details.MyTasks.Count > 0) ? details.MyTasks :
                        (details.IsGenerate) ? details.ParentTasks : 
                        details.ChildTasks;

            return tasks;
        }

        /// <summary>
        /// async void with a 200 ms delay; the list is replaced in one Reset. A null source list
        /// clears the subtasks at once.
        /// </summary>
        async void fillSubTasks(TaskDetails details)
        {
            var tasks = getSubTasks(details);
            if (tasks == null)
            {
                Subtasks.Clear();
                return;
            }

            await Task.Delay(200);

            var subTasks = TaskHelper.GetSubtasksVMs(tasks, AllUsers);
            Subtasks.Reset(subTasks);
        }

        async void fillDetailItems(TaskDetails details)
        {
            // The combined list is built once the subtasks (200 ms) and comments (50 ms) are filled.
            await Task.Delay(250);

            // Subtasks go first, then comments. Both are copied as they stand at this moment.
            DetailListItems.Clear();
            DetailListItems.AddRangeBottom(Subtasks, false);
            DetailListItems.AddRangeBottom(Comments, false);
        }

        /// <summary>
        /// Null ExternalParams keeps the previous Form, source and keys. Otherwise
        /// BusinessObjectKeys is rebuilt, and each current attachment is put under the key whose
        /// Key equals its BusinessObjectKey; keys with a null Attachments list get none.
        /// </summary>
        void fillExternalParams(TaskDetails details)
        {
            var externalParams = details.ExternalParams;
            if (externalParams == null)
                return;

            Form = externalParams.FormInitializationResult;
            ExternalSource = externalParams.ExternalSource;

            BusinessObjectKeys = new ObservableCollectionFast<BusinessObjectKeyViewModel>();

            if (externalParams.BusinessObjectKeys != null)
            {
                foreach (var boKey in externalParams.BusinessObjectKeys)
                {
                    var vm = new BusinessObjectKeyViewModel(boKey);
                    foreach (var att in Attachments)
                    {
                        if (att.BusinessObjectKey == vm.Key)
                            vm.Attachments?.Add(att);
                    }

                    BusinessObjectKeys.Add(vm);
                }
            }
        }

        /// <summary>
        /// Splits on commas without trimming, e.g. "A,B" gives ["A","B"] while "A, B" gives ["A","
        /// B"]. An empty string gives an empty list, never null.
        /// </summary>
        void fillDlpSignDocTypes(TaskDetails details)
        {
            DlpSignDocTypes = new List<string>();
            if (!string.IsNullOrEmpty(details.DlpSignDocTypes))
            {
                var dlpSignDocTypes = details.DlpSignDocTypes.Split(',');
                foreach (var dlpi in dlpSignDocTypes)
                    DlpSignDocTypes.Add(dlpi);
            }
        }

        /// <summary>
        /// Optimistic: clears the input, shows the comment and raises CommentAdded before the
        /// server replies. On failure a toast is shown and the comment is removed from both lists.
        /// Empty input does nothing.
        /// </summary>
        public async void AddComment()
        {
            if (string.IsNullOrEmpty(MessageText))
                return;

            var commentText = MessageText;
            MessageText = string.Empty;

            var comment = new Comment()
            {
                UserName = (Settings.CurrentUser.Name),
                UserId = Settings.CurrentUser.Id,
                Date = DateTime.Now,
                Message = commentText,
                IsAgree = ""
            };
            var commentVM = new CommentViewModel(comment);
            Comments.Add(commentVM);
            DetailListItems.Add(commentVM);
            CommentAdded?.Invoke(null, new EventArgs());

            // Independent tasks are addressed by their Id; document tasks by the Arso, KeyValue
            // and KidCopy triple.
            ISourceKey key;
            if (IsIndependentTask)
                key = new TaskKey(Id);
            else
                key = new DocumentKey(Arso, KeyValue, KidCopy);

            var result = await CommentRepository.AddComment(key, commentText);
            if (result.Success)
            {
                // Only a confirmed comment reaches the cached details, and only when the task is
                // cached.
                _realm.Write(() =>
                {
                    var details = _realm.Find<TaskDetails>(Id);
                    details?.Comments.Add(comment);
                });
            }
            else
            {
                ApplicationBase.Current.ShowToast(Resources.CantAddComment, ToastPosition.Bottom);
                Comments.Remove(commentVM);
                DetailListItems.Remove(commentVM);
            }
        }

        /// <summary>
        /// Unlike LoadDetails, this waits for other busy work by polling every 10 ms and then runs.
        /// It sends one request per business object key and merges all replies into
        /// AttachmentsTypesByBusinessObjectKey.
        /// </summary>
        public async Task LoadAttachmentsTypes()
        {
            while (IsBusy)
                await Task.Delay(10);

            using (new Busy(this))
            {
                if (BusinessObjectKeys != null && BusinessObjectKeys.Any())
                {
                    //получаем списки для категоризации прикреплённых файлов
                    foreach (var boKey in BusinessObjectKeys)
                    {
                        var bo = new BusinessObject()
                        {
                            Type = "TASK",
                            Id = Id,
                            BusinessObjectDefinitionCode = boKey.DefinitionCode,
                            BusinessObjectKey = boKey.Key,
                            BusineesObjectKeyType = boKey.BusinessObjectKeyType
                        };

                        var param = new GetAttachmentsTypesParam() { BusinessObject = bo };
                        var attachmentTypes = await AttachmentRepository.GetAttachmentTypes(param);
                        fillAttachmentsTypes(attachmentTypes);
                    }
                }
            }
        }

        /// <summary>
        /// Sets AttachmentLoadingRunning around the download. Returns null when the server gives no
        /// usable file.
        /// </summary>
        public async Task<string> DownloadAttachment(AttachmentViewModel attachmentModel)
        {
            AttachmentLoadingRunning = true;
            var localFilePath = await downloadAttachment(attachmentModel);
            AttachmentLoadingRunning = false;

            return localFilePath;
        }

        /// <summary>
        /// Resolves the attachment on the server, then downloads it into the documents folder under
        /// its display FileName.
        /// </summary>
        async Task<string> downloadAttachment(AttachmentViewModel attachmentModel)
        {
            attachmentModel.IsLoading = true;

            ISourceKey key;
            // A business object key is used when the attachment has a definition code and a key of
            // 0 or more; otherwise the task key or the document key is used.
            if (!string.IsNullOrEmpty(attachmentModel.BusinessObjectDefinitionCode) && attachmentModel.BusinessObjectKey > -1)
                key = new ForceBpmTaskKey(Id, attachmentModel.BusinessObjectKey, attachmentModel.BusinessObjectDefinitionCode, attachmentModel.BusinessObjectKeyType);
            else if (IsIndependentTask)
                key = new TaskKey(Id);
            else
                key = new DocumentKey(Arso, KeyValue, KidCopy);

            var result = await AttachmentRepository.GetAttachmentFile(key, attachmentModel.Id, attachmentModel.Ndor);
            // A null reply, an Id below 1 or an empty file name counts as failure and returns
            // null.
            if (result == null || result.Id < 1 || string.IsNullOrEmpty(result.FileName))
                return null;

            // The server's Id, PDF flag and temp name replace the local values.
            attachmentModel.Id = result.Id;
            attachmentModel.HasPdf = result.HasPdfCopy;
            attachmentModel.TempName = result.FileName;

            var folder = DependencyService.Get<IFileSystemHelper>().GetDocumentsFolderPath();
            var url = Extensions.GetFileUrl(attachmentModel.TempName);
            var localFilePath = await FileDownloader.DownloadFile(folder, attachmentModel.FileName, url);

            attachmentModel.IsLoading = false;

            return localFilePath;
        }

        /// <summary>
        /// Sets AttachmentLoadingRunning around the open.
        /// </summary>
        public async Task<string> OpenAttachment(AttachmentViewModel attachmentModel)
        {
            AttachmentLoadingRunning = true;
            string filePath = await openAttachment(attachmentModel);
            AttachmentLoadingRunning = false;

            return filePath;
        }

        /// <summary>
        /// Returns the recorded local path without a network call when one exists. Otherwise the
        /// file is resolved as in downloadAttachment and downloaded to the temp folder.
        /// </summary>
        async Task<string> openAttachment(AttachmentViewModel attachmentModel)
        {
            if (!string.IsNullOrEmpty(attachmentModel.LocalFilePath))
                return attachmentModel.LocalFilePath;

            attachmentModel.IsLoading = true;

            ISourceKey key;
            if (!string.IsNullOrEmpty(attachmentModel.BusinessObjectDefinitionCode) && attachmentModel.BusinessObjectKey > -1)
                key = new ForceBpmTaskKey(Id, attachmentModel.BusinessObjectKey, attachmentModel.BusinessObjectDefinitionCode, attachmentModel.BusinessObjectKeyType);
            else if (IsIndependentTask)
                key = new TaskKey(Id);
            else
                key = new DocumentKey(Arso, KeyValue, KidCopy);

            var result = await AttachmentRepository.GetAttachmentFile(key, attachmentModel.Id, attachmentModel.Ndor);
            if (result == null || result.Id < 1 || string.IsNullOrEmpty(result.FileName))
                return null;

            attachmentModel.Id = result.Id;
            attachmentModel.HasPdf = result.HasPdfCopy;
            attachmentModel.TempName = result.FileName;

            var localFilePath = await loadAttachment(attachmentModel);

            attachmentModel.IsLoading = false;

            return localFilePath;
        }

        /// <summary>
        /// Downloads by TempName into the temp folder, so TempName must already be set.
        /// </summary>
        async Task<string> loadAttachment(AttachmentViewModel attachmentModel)
        {
            var folder = await DependencyService.Get<IFileSystemHelper>().GetTempFolderPath();
            var url = Extensions.GetFileUrl(attachmentModel.TempName);
            var localFilePath = await FileDownloader.DownloadFile(folder, attachmentModel.TempName, url);

            // Only the original file path is recorded. openAttachmentPdf still looks for a
            // separate PDF copy.
            attachmentModel.LocalFilePath = localFilePath;

            return attachmentModel.LocalFilePath;
        }

        /// <summary>
        /// Sets AttachmentLoadingRunning around the PDF open.
        /// </summary>
        public async Task<string> OpenAttachmentPdf(AttachmentViewModel attachmentModel)
        {
            AttachmentLoadingRunning = true;
            string filePath = await openAttachmentPdf(attachmentModel);
            AttachmentLoadingRunning = false;

            return filePath;
        }

        /// <summary>
        /// Returns the recorded PDF path when one exists. Otherwise it resolves the file using only
        /// the task key or the document key.
        /// </summary>
        async Task<string> openAttachmentPdf(AttachmentViewModel attachmentModel)
        {
            if (!string.IsNullOrEmpty(attachmentModel.LocalPdfFilePath))
                return attachmentModel.LocalPdfFilePath;

            attachmentModel.IsLoading = true;

            ISourceKey key;
            if (IsIndependentTask)
                key = new TaskKey(Id);
            else
                key = new DocumentKey(Arso, KeyValue, KidCopy);

            var result = await AttachmentRepository.GetAttachmentFile(key, attachmentModel.Id, attachmentModel.Ndor);
            if (result == null || result.Id < 1 || string.IsNullOrEmpty(result.FileName))
                return null;


            attachmentModel.Id = result.Id;
            attachmentModel.HasPdf = result.HasPdfCopy;
            attachmentModel.TempName = result.FileName;

            var localPdfFilePath = await loadAttachmentPdf(attachmentModel);

            attachmentModel.IsLoading = false;

            return localPdfFilePath;
        }

        /// <summary>
        /// If the file itself is a PDF, one download fills both local paths. If the server has a
        /// PDF copy, the copy's temp name is the original's with its extension changed, e.g.
        /// "abc.docx" becomes "abc.pdf", and its path replaces LocalPdfFilePath. FileExt must be
        /// non-null.
        /// </summary>
        async Task<string> loadAttachmentPdf(AttachmentViewModel attachmentModel)
        {
            var folder = await DependencyService.Get<IFileSystemHelper>().GetTempFolderPath();

            if (attachmentModel.FileExt.Equals("pdf", StringComparison.OrdinalIgnoreCase))
            {
                var url = Extensions.GetFileUrl(attachmentModel.TempName);
                var localFilePath = await FileDownloader.DownloadFile(folder, attachmentModel.TempName, url);
                attachmentModel.LocalFilePath = attachmentModel.LocalPdfFilePath = localFilePath;
            }

            if (attachmentModel.HasPdf)
            {
                var pdfTempName = Path.ChangeExtension(attachmentModel.TempName, "pdf");
                var url = Extensions.GetFileUrl(pdfTempName);
                var pdfLocalFilePath = await FileDownloader.DownloadFile(folder, pdfTempName, url);
                attachmentModel.LocalPdfFilePath = pdfLocalFilePath;
            }

            // When neither case applies, the earlier LocalPdfFilePath, possibly null, is returned.
            return attachmentModel.LocalPdfFilePath;
        }

        /// <summary>
        /// Downloads by TempName without asking the server, logging start and end. signDocument
        /// uses it after the server has supplied the temp name.
        /// </summary>
        public async Task<string> LoadAttachment(AttachmentViewModel attachmentModel)
        {
            LogHelper.WriteToLog("LoadAttachment", "Start", "");
            AttachmentLoadingRunning = true;
            var folder = await DependencyService.Get<IFileSystemHelper>().GetTempFolderPath();
            LogHelper.WriteToLog("LoadAttachment Original", "Start", "");
            var url = Extensions.GetFileUrl(attachmentModel.TempName);
            var localFilePath = await FileDownloader.DownloadFile(folder, attachmentModel.TempName, url);
            LogHelper.WriteToLog("LoadAttachment Original", "End", "");
            attachmentModel.LocalFilePath = localFilePath;
            AttachmentLoadingRunning = false;
            LogHelper.WriteToLog("LoadAttachment", "End", "");
            return localFilePath;
        }

        /// <summary>
        /// async void, so the caller cannot await or observe failures. The picked bytes are written
        /// to a temp file, and the Task of the path overload is not awaited.
        /// </summary>
        public async void AddAttachment(FileData file)
        {
            string fileName = file.FileName;
            byte[] fileContents = file.DataArray;
            var folder = await DependencyService.Get<IFileSystemHelper>().GetTempFolderPath();
            var localPath = await FileHelper.Create(fileName, fileContents, folder);
            AddAttachment(localPath);
        }

        /// <summary>
        /// Same as the other picker overload, but passes the business object code, key and key type
        /// on and awaits the upload.
        /// </summary>
        public async Task AddAttachment(Plugin.FilePicker.Abstractions.FileData file, string businessObjectDefinitionCode, int businessObjectKey, int businessObjectKeyType)
        {
            string fileName = file.FileName;
            byte[] fileContents = file.DataArray;
            var folder = await DependencyService.Get<IFileSystemHelper>().GetTempFolderPath();
            var localPath = await FileHelper.Create(fileName, fileContents, folder);
            await AddAttachment(localPath, businessObjectDefinitionCode, businessObjectKey, businessObjectKeyType);
        }

        /// <summary>
        /// Shows the file at once as loading, uploads it, and then registers it on the server under
        /// the right key. On failure it shows a toast and removes the file. The defaults of null
        /// and -1 mean no business object.
        /// </summary>
        public async Task AddAttachment(string filePath, string businessObjectDefinitionCode = null, int businessObjectKey = -1, int businessObjectKeyType = -1)
        {
            var attachmentViewModel = new AttachmentViewModel()
            {
                FileExt = Path.GetExtension(filePath).Replace(".", string.Empty),
                FileName = Path.GetFileName(filePath),
                LocalFilePath = filePath,
                IsLoading = true
            };

            Attachments.Add(attachmentViewModel);
            HasAttachments = true;


            // The TempName read later is sent to the server together with the file name.
            await attachmentViewModel.UploadFileOnServer();

            ISourceKey key;
            // The attachment is placed at the top of a business object's list only when a key with
            // the same Key and DefinitionCode exists. The business object key is used for the
            // request either way.
            if (!string.IsNullOrEmpty(businessObjectDefinitionCode) && businessObjectKey > -1)
            {
                var boKey = BusinessObjectKeys.FirstOrDefault(bo => bo.Key == businessObjectKey && Text.CompareEx(bo.DefinitionCode, businessObjectDefinitionCode));
                if (boKey != null && boKey.Attachments != null)
                {
                    attachmentViewModel.BusinessObjectDefinitionCode = businessObjectDefinitionCode;
                    attachmentViewModel.BusinessObjectKey = businessObjectKey;
                    attachmentViewModel.BusinessObjectKeyType = businessObjectKeyType;
                    boKey.Attachments.Insert(0, attachmentViewModel);
                }
                key = new ForceBpmTaskKey(Id, businessObjectKey, businessObjectDefinitionCode, businessObjectKeyType);
            }
            else if (IsIndependentTask)
                key = new TaskKey(Id);
            else
                key = new DocumentKey(Arso, KeyValue, KidCopy);

            var fileName = attachmentViewModel.FileName;
            var tempName = attachmentViewModel.TempName;
            var result = await AttachmentRepository.AddAttachment(key, fileName, tempName);

            attachmentViewModel.IsLoading = false;

            if (result.Success)
            {
                // A positive Id is taken over directly. Otherwise the whole task is reloaded from
                // the server; fillAttachments then clears the list, replacing the local
                // placeholder with the server's entries.
                if (result.Id > 0)
                {
                    attachmentViewModel.Id = result.Id;
                    attachmentViewModel.IsMy = true;
                }
                else
                {
                    var details = await GetDocumentDetails();
                    if (details != null)
                    {
                        fillAttachments(details);
                        fillExternalParams(details);
                        fillDlpSignDocTypes(details);
                    }
                }

                AttachmentAdded?.Invoke(null, EventArgs.Empty);

                // Adds the attachment to the cached details. When it is the only attachment shown,
                // every cached TaskInfo with this Id gets HasOrig set to 1.
                _realm.Write(() =>
                {
                    var details = _realm.Find<TaskDetails>(Id);
                    details?.Attachments.Add(attachmentViewModel.ToAttachment());

                    if (Attachments.Count == 1)
                    {
                        _realm.All<TaskInfo>().Where(t => t.Id == Id).ToList().ForEach(t => t.HasOrig = 1);
                    }
                });
            }
            else
            {
                var errorMessage = string.IsNullOrEmpty(result.ErrorMessage) ? Resources.ErrorWhileAddingAttachment : result.ErrorMessage;
                ApplicationBase.Current.ShowToast(errorMessage, ToastPosition.Bottom);
                Attachments.Remove(attachmentViewModel);
                HasAttachments = Attachments.Count > 0;
            }
        }

        /// <summary>
        /// Optimistic: removes the attachment from the screen, and from its business object list,
        /// before the server call. On failure it is added back at the end of the lists, not in its
        /// old position.
        /// </summary>
        public async void RemoveAttachment(AttachmentViewModel attachmentVM)
        {
            Attachments.Remove(attachmentVM);
            HasAttachments = Attachments.Count > 0;

            ISourceKey key;
            if (!string.IsNullOrEmpty(attachmentVM.BusinessObjectDefinitionCode) && attachmentVM.BusinessObjectKey > -1)
            {
                var boKey = BusinessObjectKeys.FirstOrDefault(bo => bo.Key == attachmentVM.BusinessObjectKey && Text.CompareEx(bo.DefinitionCode, attachmentVM.BusinessObjectDefinitionCode));
                if (boKey != null && boKey.Attachments != null)
                {
                    boKey.Attachments.Remove(attachmentVM);
                }
                key = new ForceBpmTaskKey(Id, attachmentVM.BusinessObjectKey, attachmentVM.BusinessObjectDefinitionCode, attachmentVM.BusinessObjectKeyType);
            }
            else if (IsIndependentTask)
                key = new TaskKey(Id);
            else
                key = new DocumentKey(Arso, KeyValue, KidCopy);

            var result = await AttachmentRepository.DeleteAttachment(key, attachmentVM.Ndor, attachmentVM.Id);

            if (result.Success)
            {
                _realm.Write(() =>
                {
                    var details = _realm.Find<TaskDetails>(Id);
                    if (details != null)
                    {
                        // Removes only the first cached entry whose Id and FileName both match.
                        var index = -1;
                        for (int i = 0; i < details.Attachments.Count; i++)
                        {
                            if (details.Attachments[i].Id == attachmentVM.Id && details.Attachments[i].FileName == attachmentVM.FileName)
                            {
                                index = i;
                                break;
                            }
                        }
                        if (index >= 0)
                        {
                            details.Attachments.RemoveAt(index);
                        }
                    }
                });
            }
            else
            {
                var errorMessage = string.IsNullOrEmpty(result.ErrorMessage) ? Resources.ErrorWhileDeletingAttachment : result.ErrorMessage;
                ApplicationBase.Current.ShowToast(errorMessage, ToastPosition.Bottom);

                Attachments.Add(attachmentVM);
                if (!string.IsNullOrEmpty(attachmentVM.BusinessObjectDefinitionCode) && attachmentVM.BusinessObjectKey > -1)
                {
                    var boKey = BusinessObjectKeys.FirstOrDefault(bo => bo.Key == attachmentVM.BusinessObjectKey && Text.CompareEx(bo.DefinitionCode, attachmentVM.BusinessObjectDefinitionCode));
                    if (boKey != null && boKey.Attachments != null)
                    {
                        boKey.Attachments.Add(attachmentVM);
                    }
                }
                HasAttachments = true;
            }
        }

        /// <summary>
        /// Removes by server id only and changes no local list or cache entry. Convert.ToBoolean
        /// reads the result.
        /// </summary>
        public async Task<bool> RemoveAttachment(long attachmentId)
        {
            LogHelper.WriteToLog("RemoveAttachment", "Start", "");
            var result = await AttachmentRepository.RemoveAttachment(attachmentId);
            LogHelper.WriteToLog("RemoveAttachment", "Success - " + result, "");
            LogHelper.WriteToLog("RemoveAttachment", "End", "");
            return Convert.ToBoolean(result);
        }

        /// <summary>
        /// An attachment without a TempName is first resolved through openAttachmentPdf, which also
        /// downloads its PDF form.
        /// </summary>
        public async Task<SignatureResult> SignAttachment(AttachmentViewModel attachment, IProgressDialog loading)
        {
            if (string.IsNullOrEmpty(attachment.TempName))
                await openAttachmentPdf(attachment);

            var signResult = await SignHelper.SignAttachment(attachment, loading);

            return signResult;
        }

        public async Task<ResultBase> SmAfterSignDocumentResolution(object documentSignResult, string signature)
        {
            var result = await SignatureRepository.SmAfterSignDocumentResolution(documentSignResult, signature);

            return result;
        }

        /// <summary>
        /// Returns an empty string on success, or an error text. The server builds the resolution
        /// document; it is downloaded, signed, and the signature is sent back. If the last step
        /// fails, the created attachment is removed from the server.
        /// </summary>
        async Task<string> signDocument(IProgressDialog loading)
        {
            LogHelper.WriteToLog("SignDocument", "Start", "");
            var result = await SignatureRepository.SignDocumentResolution(Id);
            if (result == null)
            {
                LogHelper.WriteToLog("SignDocument", "Result=NULL " + Resources.ErrorWhileSigningDocument, "");
                return Resources.ErrorWhileSigningDocument;
            }
            if (result.ContainsKey("ERRORMESSAGE"))
            {
                LogHelper.WriteToLog("SignDocument", string.Format("Result=NULL {0}", result["ERRORMESSAGE"]), "");
                return (string)result["ERRORMESSAGE"];
            }
            // The ID, FILETYPE and FILENAME keys must all be present. ID must be a boxed long for
            // the cast below.
            if (!result.ContainsKey("ID") || !result.ContainsKey("FILETYPE") || !result.ContainsKey("FILENAME"))
            {
                LogHelper.WriteToLog("SignDocument", "Result=NULL " + Resources.ErrorWhileSigningDocument, "");
                return Resources.ErrorWhileSigningDocument;
            }
            var docAttachment = new AttachmentViewModel()
            {
                Id = (long)result["ID"],
                FileExt = (string)result["FILETYPE"],
                TempName = (string)result["FILENAME"]
            };
            var docSignResult = result["SignDocumentTasksResult"];

            // Both local paths point to the downloaded file, and TempName is already set, so
            // SignAttachment goes straight to signing.
            docAttachment.LocalFilePath = docAttachment.LocalPdfFilePath = await LoadAttachment(docAttachment);
            var signResult = await SignAttachment(docAttachment, loading);

            var resultSignAfter = await SignatureRepository.AfterSignDocumentResolution(docSignResult, signResult.Signature);

            LogHelper.WriteToLog("SignDocument AfterSignDocumentResolution", "Success - " + resultSignAfter, "");

            if (!Convert.ToBoolean(resultSignAfter))
            {
                await RemoveAttachment(docAttachment.Id);
                return Resources.ErrorWhileSigningDocument;
            }
            LogHelper.WriteToLog("SignDocument", "End", "");
            return string.Empty;
        }

        /// <summary>
        /// An empty status string moves the task back to work; on success DateFact is reset to
        /// DateTime.MinValue.
        /// </summary>
        public async Task<DocumentMoveResult> TaskToWork()
        {
            var workStatus = string.Empty;
            var moveResult = await taskComplete(workStatus);
            if (moveResult.Success)
            {
                Status = workStatus;
                DateFact = DateTime.MinValue;
            }

            return moveResult;
        }

        /// <summary>
        /// HideDoc follows Success. The log is empty on success, otherwise the server's message or
        /// a fallback text.
        /// </summary>
        async Task<DocumentMoveResult> taskComplete(string status, string comment = "", string submissions = null)
        {
            var completeResult = await DocumentRepository.CompleteTask(Id, status, comment, submissions);
            LogHelper.WriteToLog("SetDocumentComplete", string.Format("Success - {0}", completeResult.Success), "");

            var moveResult = new DocumentMoveResult()
            {
                Success = completeResult.Success,
                HideDoc = completeResult.Success,
                Log = (completeResult.Success) ? string.Empty : string.IsNullOrEmpty(completeResult.ErrorMessage) ? Resources.UnableToPerformAction : completeResult.ErrorMessage
            };

            return moveResult;
        }

        /// <summary>
        /// Direction 0 sends the document back, with the reason as the comment.
        /// </summary>
        public async Task<DocumentMoveResult> RejectDocument(string reason)
        {
            var moveResult = await moveDocument(0, reason);

            return moveResult;
        }

        /// <summary>
        /// A non-generated task is completed with status "+" and the current time. A generated task
        /// is first signed as SignType requires and then moved forward with direction 1. Any
        /// signing failure returns at once without moving. SignType must be non-null.
        /// </summary>
        public async Task<DocumentMoveResult> ApproveDocument(IProgressDialog loading, string comment = "", string submissions = null)
        {
            LogHelper.WriteToLog("ApproveDocument", "Start", "");
            if (!IsGenerate)
            {
                string doneStatus = "+";

                var doneResult = await taskComplete(doneStatus, comment, submissions);

                if (doneResult.Success)
                {
                    Status = doneStatus;
                    DateFact = DateTime.Now;
                }

                return doneResult;
                

            }

            switch (SignType.ToUpper())
            {
                case "DLPSIGNDOC":
                    // With no attachments nothing is signed. With a type list, each attachment
                    // whose Type is listed is signed, stopping at the first failure. With no list,
                    // only the first attachment is signed.
                    if (Attachments.Count > 0)
                    {
                        if (DlpSignDocTypes != null && DlpSignDocTypes.Any())
                        {
                            foreach (var attachment in Attachments)
                            {
                                if (DlpSignDocTypes.Contains(attachment.Type))
                                {
                                    if (string.IsNullOrEmpty(attachment.TempName))
                                        await openAttachmentPdf(attachment);

                                    var signResult = await SignAttachment(attachment, loading);
                                    if (!signResult.Success)
                                    {
                                        return new DocumentMoveResult()
                                        { Success = false, HideDoc = false, Log = signResult.Error };
                                    }
                                }
                            }
                        }
                        else
                        {
                            var attachment = Attachments[0];
                            var signResult = await SignAttachment(attachment, loading);

                            if (!signResult.Success)
                            {
                                return new DocumentMoveResult()
                                { Success = false, HideDoc = false, Log = signResult.Error };
                            }
                        }
                    }
                    break;

                case "DLPSIGNRES":
                    var errorResult = await signDocument(loading);
                    if (!string.IsNullOrEmpty(errorResult))
                        return new DocumentMoveResult()
                        { Success = false, HideDoc = false, Log = errorResult };
                    break;
            }

            // Sign types other than the two handled above go straight to the move.
            var moveResult = await moveDocument(1, comment);

            LogHelper.WriteToLog("ApproveDocument", "End", "");

            return moveResult;
        }

        /// <summary>
        /// When the server refuses and asks a YESNO question, the user's answer is stored in the
        /// dialog parameters and the move is sent again with them. This repeats as long as the
        /// server keeps asking. Other dialog types are returned unanswered.
        /// </summary>
        async Task<DocumentMoveResult> moveDocument(int direction, string comment, DocumentDialogParams dialogParams = null)
        {
            LogHelper.WriteToLog("MoveDocument", "Start", string.Format("Direction = {0}", direction));

            var docResult = await DocumentRepository.MoveDocument(Arso, KeyValue, KidCopy, direction, comment, false, dialogParams, Id);
            if (!docResult.Success && docResult.DialogParams != null)
            {
                LogHelper.WriteToLog("MoveDocument", "Success = FALSE && DialogParams != NULL", "");
                if (docResult.DialogParams.DialogType.ToUpper() == "YESNO")
                {
                    LogHelper.WriteToLog("MoveDocument", "DialogType == YESNO", "Start");
                    var dlgParams = docResult.DialogParams;
                    dlgParams.Result = await UserDialogs.Instance.ConfirmAsync(docResult.DialogParams.Message, Name, Resources.Yes, Resources.No);
                    LogHelper.WriteToLog("MoveDocument", "DialogType == YESNO", "End");
                    return await moveDocument(direction, comment, docResult.DialogParams);
                }
            }
            LogHelper.WriteToLog("MoveDocument", "End", "");

            return docResult;
        }

        /// <summary>
        /// Optimistic: Case changes first. The old case, if it has a positive Id, is unbound first;
        /// if that fails, the old case is restored and the method stops. If binding the new case
        /// then fails, Case becomes null, since the old one is already unbound. case_ must be
        /// non-null.
        /// </summary>
        public async void BindToCase(Case case_)
        {
            var oldCase = Case;

            Case = case_;

            if (oldCase != null && oldCase.Id > 0)
            {
                var unbinded = await bindTask(oldCase.Id, false);
                if (!unbinded)
                {
                    Case = oldCase;
                    ApplicationBase.Current.ShowToast(Resources.CouldNotUnBindTaskFromPreviousCase, ToastPosition.Bottom);
                    return;
                }
            }

            var binded = await bindTask(case_.Id, true);
            if (!binded)
            {
                Case = null;
                ApplicationBase.Current.ShowToast(Resources.CouldNotBindTaskToCase, ToastPosition.Bottom);
            }
        }

        /// <summary>
        /// True only when the reply contains SUCCESS and it converts to true; a null reply gives
        /// false.
        /// </summary>
        async Task<bool> bindTask(int caseId, bool bind)
        {
            var success = false;
            var result = await CaseRepository.BindTask(caseId, Id, bind);
            if (result != null && result.ContainsKey("SUCCESS"))
            {
                success = Convert.ToBoolean(result["SUCCESS"]);
            }
            return success;
        }

        /// <summary>
        /// Inserts the new task info at the start of the cached list chosen by getSubTasks, inside
        /// a write transaction, then refreshes. The task's details must be cached, and the chosen
        /// list non-null.
        /// </summary>
        public void AddSubtask(AddTaskViewModel vm)
        {
            var subtaskVM = new SubtaskViewModel(vm);
            var info = vm.ToTaskInfo();
            subtaskVM.AllInfo = info;

            _realm.Write(() =>
            {
                var details = _realm.Find<TaskDetails>(Id);
                var tasks = getSubTasks(details);
                tasks.Insert(0, info);

                fillSubTasks(details);
                fillDocumentDetails(details);
            });
        }

        /// <summary>
        /// Removes the subtask from the parent's cached list, then deletes every cached TaskInfo
        /// with that Id. Both steps run in one transaction before the refresh.
        /// </summary>
        public void DeleteSubtask(int deleteTaskId)
        {
            _realm.Write(() =>
            {
                var details = _realm.Find<TaskDetails>(Id);
                var tasks = getSubTasks(details);
                var subtask = tasks.FirstOrDefault(i => i.Id == deleteTaskId);
                if (subtask != null)
                    tasks.Remove(subtask);

                var subtasks = _realm.All<TaskInfo>().Where(i => i.Id == deleteTaskId);
                _realm.RemoveRange(subtasks);

                fillSubTasks(details);
                fillDocumentDetails(details);
            });
        }

        /// <summary>
        /// Builds the executor list with the performer first as EXECUTOR and the co-executors after
        /// it. It then copies the edited values into matching items of Subtasks and DetailListItems
        /// and into every cached TaskInfo and TaskDetails with that Id.
        /// </summary>
        public void UpdateSubtask(EditTaskViewModel editVM)
        {
            var executors = new ObservableCollection<Executor>();
            executors.Add(new Executor(editVM.Performer) { Role = "EXECUTOR" });
            foreach (var executor in editVM.CoExecutors)
            {
                executors.Add(new Executor(executor) { Role = "COEXECUTOR" });
            }
            
        var subtaskVM = (SubtaskViewModel)Subtasks.FirstOrDefault(d => (d as SubtaskViewModel)?.Id == editVM.Id);
            if (subtaskVM != null)
            {
                subtaskVM.DatePlan = editVM.DatePlan;
                subtaskVM.ResolutionText = editVM.ResolutionText;
                subtaskVM.ShortInfo = editVM.ResolutionDescription;
                subtaskVM.Requisites = editVM.Requisites;
                subtaskVM.DocType = editVM.DocType;
                subtaskVM.Status = editVM.Status;
                subtaskVM.DateFact = editVM.DateFact;
                subtaskVM.Performer = editVM.Performer;
                subtaskVM.CoExecutors = editVM.CoExecutors;
                subtaskVM.Observers = editVM.Observers;
                subtaskVM.Executors = executors;
            }

            var itemVM = (SubtaskViewModel)DetailListItems.FirstOrDefault(d => (d as SubtaskViewModel)?.Id == editVM.Id);
            if (itemVM != null)
            {
                itemVM.DatePlan = editVM.DatePlan;
                itemVM.ResolutionText = editVM.ResolutionText;
                itemVM.ShortInfo = editVM.ResolutionDescription;
                itemVM.Requisites = editVM.Requisites;
                itemVM.DocType = editVM.DocType;
                itemVM.Status = editVM.Status;
                itemVM.DateFact = editVM.DateFact;
                itemVM.Performer = editVM.Performer;
                itemVM.CoExecutors = editVM.CoExecutors;
                itemVM.Observers = editVM.Observers;
                itemVM.Executors = executors;
            }

            // On Android each list is reset with a copy of its own items after the in-place edits.
            if (Device.RuntimePlatform == Device.Android)
            {
                Subtasks.Reset(new ObservableCollectionFast<DetailViewModel>(Subtasks));
                DetailListItems.Reset(new ObservableCollectionFast<DetailViewModel>(DetailListItems));
            }

            var participants = ParticipantHelper.GetParticipants(editVM.CoExecutors, editVM.Observers);

            _realm.Write(() =>
            {
                // TaskInfo rows get no DateFact, unlike the TaskDetails rows below.
                var tasks = _realm.All<TaskInfo>().Where(t => t.Id == editVM.Id);
                foreach (var task in tasks)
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
                    task.PerformerId = editVM.Performer.Id;
                    task.Performer = editVM.Performer.Name;
                }

                var details = _realm.All<TaskDetails>().Where(t => t.Id == editVM.Id);
                foreach (var detail in details)
                {
                    detail.DatePlanOffset = editVM.DatePlan;
                    detail.Name = editVM.ResolutionText;
                    detail.DocText = editVM.ResolutionDescription;
                    detail.Caption = editVM.Requisites;
                    detail.DocType = editVM.DocType;
                    detail.Participants.Clear();
                    foreach (var participant in participants)
                    {
                        detail.Participants.Add(participant);
                    }
                    detail.Status = editVM.Status;
                    detail.DateFact = editVM.DateFact;
                    detail.Performer = editVM.Performer.Name;
                    detail.PerformerId = editVM.Performer.Id;
                }
            });
        }

        /// <summary>
        /// Passes the comment to the server and returns its result unchanged.
        /// </summary>
        public async Task<ResultBase> ReturnToExecutor(string comment)
        {
            var result = await TaskRepository.ReturnToExecutor(Id, comment);

            return result;
        }

        /// <summary>
        /// async void; records that the given tab was viewed, with the key chosen as for comments.
        /// The result is not used.
        /// </summary>
        public async void SaveViewDate(string tabId)
        {
            ISourceKey key;
            if (IsIndependentTask)
                key = new TaskKey(Id);
            else
                key = new DocumentKey(Arso, KeyValue, KidCopy);

            var result = await TaskRepository.SaveViewDate(key, tabId);
        }

        #endregion
    }
}
