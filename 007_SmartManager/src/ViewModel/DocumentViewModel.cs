/*
 * Turns a task record, either a list row (TaskInfo) or a detail record (TaskDetails), into
 * bindable display state for a task card. FillDocumentViewModel copies the record's fields and
 * builds display values from them: the shown name, the author, the resolution text, the HTML
 * description and the photo URLs. Several setters update other properties: Status sets Category,
 * each photo setter sets its URL, IsChecked sets CheckImage, and ShowMultiChoiceButton resets
 * IsChecked. The commands toggle local state and announce it through MessagingCenter, passing this
 * instance. On Android, the favorite and check commands set flags that make Tapped ignore the tap
 * that follows them.
 */
using System;
using System.Linq;
using System.Windows.Input;
using Common.CoreStandard;
using Common.CoreStandard.Helpers;
using Common.CoreStandard.ViewModel;
using Realms;
using SmartManager.Helpers;
using SmartManager.Model;
using SmartManager.Model.Result;
using SmartManager.Properties;
using SmartManager.Repository;
using Xamarin.Forms;
using Settings = SmartManager.Helpers.Settings;

namespace SmartManager.ViewModel
{
    public class DocumentViewModel : BaseViewModel
    {   
        /// <summary>
        /// Leaves every property at its default so a subclass can fill it later through the
        /// protected FillDocumentViewModel overloads.
        /// </summary>
        public DocumentViewModel()
        {

        }

        /// <summary>
        /// Fills all properties from the list row at once; see FillDocumentViewModel(TaskInfo) for
        /// how derived values are chosen.
        /// </summary>
        public DocumentViewModel(TaskInfo task)
        {
            FillDocumentViewModel(task);
        }
        #region properties

        private int _id;

        public int Id
        {
            get => _id;
            set => SetPropertyChanged(ref _id, value);
        }

        private string _status;
        /// <summary>
        /// Status codes map to categories: "+" gives DonePerformed and "*" gives InWork. Any other
        /// value, null included, gives InPlan. Category is rewritten on every assignment, after
        /// Status itself is stored.
        /// </summary>
        public string Status {
            get => _status;
            set
            {
                SetPropertyChanged(ref _status, value);
                switch (value)
                {
                    case "+":
                        Category = Resources.DonePerformed;
                        break;
                    case "*":
                        Category = Resources.InWork;
                        break;
                    default:
                        Category = Resources.InPlan;
                        break;
                }
            }
        }

        private string _category;
        public string Category
        {
            get => _category;
            set => SetPropertyChanged(ref _category, value);
        }
        private string _arso;
        public string Arso
        {
            get => _arso;
            set => SetPropertyChanged(ref _arso, value);
        }

        private string _keyValue;
        public string KeyValue
        {
            get => _keyValue;
            set => SetPropertyChanged(ref _keyValue, value);
        }

        private bool _isMy;
        public bool IsMy
        {
            get => _isMy;
            set => SetPropertyChanged(ref _isMy, value);
        }

        private string _kidCopy;

        public string KidCopy
        {
            get => _kidCopy;
            set => SetPropertyChanged(ref _kidCopy, value);
        }

        private string _requisistes;
        public string Requisites
        {
            get => _requisistes;
            set => SetPropertyChanged(ref _requisistes, value);
        }

        private DateTime _date;
        public DateTime Date
        {
            get => _date;
            set => SetPropertyChanged(ref _date, value);
        }

        private bool _hasDate;

        public bool HasDate
        {
            get => _hasDate;
            set => SetPropertyChanged(ref _hasDate, value);
        }

        private string _signType;
        public string SignType
        {
            get => _signType;
            set => SetPropertyChanged(ref _signType, value);
        }

        private string _docType;

        public string DocType
        {
            get => _docType;
            set => SetPropertyChanged(ref _docType, value);
        }

        private string _organization;
        public string Organization
        {
            get => _organization;
            set => SetPropertyChanged(ref _organization, value);
        }

        private string _user;
        public string User
        {
            get => _user;
            set => SetPropertyChanged(ref _user, value);
        }

        private string _shortInfo;
        public string ShortInfo
        {
            get => _shortInfo;
            set => SetPropertyChanged(ref _shortInfo, value);
        }

        private bool _isImmediately;
        public bool IsImmediately
        {
            get => _isImmediately;
            set => SetPropertyChanged(ref _isImmediately, value);
        }

        private bool _needInitiatorSignature;
        public bool NeedInitiatorSignature
        {
            get => _needInitiatorSignature;
            set => SetPropertyChanged(ref _needInitiatorSignature, value);
        }

        private bool _hasSignature;
        public bool HasSignature
        {
            get => _hasSignature;
            set => SetPropertyChanged(ref _hasSignature, value);
        }

        private int _prescriptionSubTasksCount;
        public int PrescriptionSubTasksCount
        {
            get => _prescriptionSubTasksCount;
            set => SetPropertyChanged(ref _prescriptionSubTasksCount, value);
        }

        private int _doneSubTasksCount;
        public int DoneSubTasksCount
        {
            get => _doneSubTasksCount;
            set => SetPropertyChanged(ref _doneSubTasksCount, value);
        }

        private bool _isGenerate;
        public bool IsGenerate
        {
            get => _isGenerate;
            set => SetPropertyChanged(ref _isGenerate, value);
        }

        private string _performer;

        public string Performer
        {
            get => _performer;
            set => SetPropertyChanged(ref _performer, value);
        }

        private string _performerId;

        public string PerformerId
        {
            get => _performerId;
            set => SetPropertyChanged(ref _performerId, value);
        }

        /// <summary>
        /// Only the URL goes through SetPropertyChanged here; the raw value is just stored. A null
        /// or empty photo falls back to the bundled "profile.png"; otherwise GetContentFileUrl
        /// builds the URL.
        /// </summary>
        private string _performerPhoto;

        public string PerformerPhoto
        {
            get => _performerPhoto;
            set
            {
                _performerPhoto = value;
                PerformerPhotoUrl = string.IsNullOrEmpty(value) ? "profile.png" : value.GetContentFileUrl();
            }
        }

        private string _performerPhotoUrl;

        public string PerformerPhotoUrl
        {
            get => _performerPhotoUrl;
            set => SetPropertyChanged(ref _performerPhotoUrl, value);
        }

        private string _declarer;
        public string Declarer
        {
            get => _declarer;
            set => SetPropertyChanged(ref _declarer, value);
        }

        private string _declarerId;
        public string DeclarerId
        {
            get => _declarerId;
            set => SetPropertyChanged(ref _declarerId, value);
        }

        private string _addedFio;
        public string AddedFio
        {
            get => _addedFio;
            set => SetPropertyChanged(ref _addedFio, value);
        }

        private string _addedId;
        public string AddedId
        {
            get => _addedId;
            set => SetPropertyChanged(ref _addedId, value);
        }

        private string _resolutionText;
        public virtual string ResolutionText
        {
            get => _resolutionText;
            set => SetPropertyChanged(ref _resolutionText, value);
        }

        private DateTime _resolutionDate;
        public DateTime ResolutionDate
        {
            get => _resolutionDate;
            set => SetPropertyChanged(ref _resolutionDate, value);
        }

        private bool _isResponsible;
        public bool IsResponsible
        {
            get => _isResponsible;
            set => SetPropertyChanged(ref _isResponsible, value);
        }

        private bool _isAgreement;

        public bool IsAgreement
        {
            get => _isAgreement;
            set => SetPropertyChanged(ref _isAgreement, value);
        }

        private bool _needApprove;

        public bool NeedApprove
        {
            get => _needApprove;
            set => SetPropertyChanged(ref _needApprove, value);
        }

        private bool _needComment;

        public bool NeedComment
        {
            get => _needComment;
            set => SetPropertyChanged(ref _needComment, value);
        }

        private bool _isNotRead;

        public bool IsNotRead
        {
            get => _isNotRead;
            set => SetPropertyChanged(ref _isNotRead, value);
        }

        private bool _isFavorite;

        public bool IsFavorite
        {
            get => _isFavorite;
            set => SetPropertyChanged(ref _isFavorite, value);
        }

        private bool _isDocTextHtml;

        public bool IsDocTextHtml
        {
            get => _isDocTextHtml;
            set => SetPropertyChanged(ref _isDocTextHtml, value);
        }

        private string _role;

        public string Role
        {
            get => _role;
            set => SetPropertyChanged(ref _role, value);
        }

        private string _authorFio;

        public string AuthorFio
        {
            get => _authorFio;
            set => SetPropertyChanged(ref _authorFio, value);
        }

        private string _authorPhoto;
        public string AuthorPhoto
        {
            get => _authorPhoto;
            set
            {
                _authorPhoto = value;
                AuthorPhotoUrl = string.IsNullOrEmpty(value) ? "profile.png" : value.GetContentFileUrl();
            }
        }

        private string _authorPhotoUrl;
        public string AuthorPhotoUrl
        {
            get => _authorPhotoUrl;
            set => SetPropertyChanged(ref _authorPhotoUrl, value);
        }

        private string _declarerPhoto;
        public string DeclarerPhoto
        {
            get => _declarerPhoto;
            set
            {
                _declarerPhoto = value;
                DeclarerPhotoUrl = string.IsNullOrEmpty(value) ? "profile.png" : value.GetContentFileUrl();
            }
        }

        /// <summary>
        /// Assigned by the DeclarerPhoto setter, as a plain auto-property.
        /// </summary>
        public string DeclarerPhotoUrl { get; set; }

        /// <summary>
        /// Fixed grey hex color used for the declarer avatar, and likewise for AddedColor below.
        /// </summary>
        public string DeclarerColor => "#949AA5";

        public string AddedColor => "#949AA5";

        private string _addedPhoto;
        public string AddedPhoto
        {
            get => _addedPhoto;
            set
            {
                _addedPhoto = value;
                AddedPhotoUrl = string.IsNullOrEmpty(value) ? "profile.png" : value.GetContentFileUrl();
            }
        }
        /// <summary>
        /// Assigned by the AddedPhoto setter, as a plain auto-property.
        /// </summary>
        public string AddedPhotoUrl { get; set; }

        private string _name;

        public string Name
        {
            get => _name;
            set => SetPropertyChanged(ref _name, value);
        }

        private bool _isIndependentTask;

        public bool IsIndependentTask
        {
            get => _isIndependentTask;
            set => SetPropertyChanged(ref _isIndependentTask, value);
        }

        private string _htmlDescription;

        /// <summary>
        /// A setter that patches the HTML so the platform font applies to the description text; the
        /// getter returns the patched string.
        /// </summary>
        public string HtmlDescription
        {
            get => _htmlDescription;
            set
            {
                if(!string.IsNullOrEmpty(value))
                {
                    // The search ignores case, and the insert offset of 7 is the length of
                    // "<style>". Example: "<html><style>p{}" finds the tag at 6, so the rule goes
                    // in at 13, right after the tag. Because the test is index > 0, a tag at the
                    // very start of the string is left unpatched. Null or empty values pass
                    // through unchanged.
                    int index = value.IndexOf("<style>", StringComparison.InvariantCultureIgnoreCase);
                    if (index > 0)
                    {
                        // Because on iOS platform font-family in task description not renders
                        string fontVariable = Device.RuntimePlatform == "iOS" ? "HelveticaNeue" : "Roboto";
                        value = value.Insert(index + 7, "body, p, h1, td { font-family: " + fontVariable + " !important;} ");
                    }
                }
                SetPropertyChanged(ref _htmlDescription, value);
            }
        }

        private bool _hasOrig;

        public bool HasOrig
        {
            get => _hasOrig;
            set => SetPropertyChanged(ref _hasOrig, value);
        }

        private bool _isCurrent;

        public bool IsCurrent
        {
            get => _isCurrent;
            set => SetPropertyChanged(ref _isCurrent, value);
        }

        /// <summary>
        /// Set only by the fill methods. A positive value also blanks ShortInfo there.
        /// </summary>
        public int CaseId { get; private set; }

        private DateTime _dateFact;

        public DateTime DateFact
        {
            get => _dateFact;
            set => SetPropertyChanged(ref _dateFact, value);
        }

        private bool _isRange;

        public bool IsRange
        {
            get => _isRange;
            set => SetPropertyChanged(ref _isRange, value);
        }

        /// <summary>
        /// When IsRange is false the card shows the author; when it is true it shows the performer.
        /// TaskUserPhotoUrl below follows the same switch.
        /// </summary>
        public string TaskUserName => !IsRange ? AuthorFio : Performer;

        public string TaskUserPhotoUrl => !IsRange ? AuthorPhotoUrl : PerformerPhotoUrl;

        /// <summary>
        /// A star row when an organization is present; otherwise a zero-height absolute row
        /// collapses it.
        /// </summary>
        public GridLength OrganizationHeight
        {
            get
            {
                if (!string.IsNullOrEmpty(Organization))
                    return new GridLength(1, GridUnitType.Star);

                return new GridLength(0, GridUnitType.Absolute);
            }
        }

        /// <summary>
        /// The prescribed count is tested, so a task with subtasks shows the badge even when none
        /// are done.
        /// </summary>
        public bool HasSubTasks => PrescriptionSubTasksCount > 0;
        /// <summary>
        /// Prescribed count first, done count second: 5 prescribed with 2 done reads "5 / 2".
        /// </summary>
        public string SubTasks => $"{PrescriptionSubTasksCount} / {DoneSubTasksCount}";

        /// <summary>
        /// Collapses the subtask column to zero width when there are no prescribed subtasks.
        /// </summary>
        public GridLength SubTasksWidth
        {
            get
            {
                if (!HasSubTasks)
                    return new GridLength(0, GridUnitType.Absolute);

                return new GridLength(1, GridUnitType.Star);
            }
        }

        /// <summary>
        /// Returns no image without subtasks. It returns the blue user icon while the counts differ
        /// (5 / 2) and the checked icon once they match (5 / 5).
        /// </summary>
        public string SubTasksImage
        {
            get
            {
                if (!HasSubTasks)
                    return null;

                if (PrescriptionSubTasksCount != DoneSubTasksCount)
                    return "user_blue.png";

                return "checked_user.png";
            }
        }


        private string _externalSource;
        public string ExternalSource
        {
            get => _externalSource;
            set => SetPropertyChanged(ref _externalSource, value);
        }

        private bool _isToggled;
        private Command _toggleFavoriteCommand;
        /// <summary>
        /// Created lazily and cached, so bindings always get the same Command instance.
        /// </summary>
        public Command ToggleFavoriteCommand
        {
            get
            {
                return _toggleFavoriteCommand ?? (_toggleFavoriteCommand = new Command(async () =>
                {
                    if (Device.RuntimePlatform == "Android")
                    {
                        // Marks that this press came from the favorite control, so the next Tapped
                        // on Android is swallowed instead of opening the task.
                        _isToggled = true;
                    }

                    // Flips the flag before the server call so the UI responds at once. The new
                    // value then decides whether the add or the remove call is made.
                    IsFavorite = !IsFavorite;

                    TaskFavoriteResult result = IsFavorite ? await TaskRepository.AddToFavorite(Id) : await TaskRepository.RemoveFromFavorite(Id);
                    if (result.Success)
                    {
                        var realm = RealmHelper.GetInstance();
                        // Only after the server succeeds is the local Realm cache updated, inside
                        // one write transaction.
                        realm.Write(() =>
                        {
                            // Several cached TaskInfo rows can share this Id, so every match is
                            // updated. The TaskDetails row is looked up by key and may be absent.
                            var tasks = realm.All<TaskInfo>().Where(t => t.Id == Id);
                            foreach (var task in tasks)
                            {
                                task.IsFavorite = IsFavorite;
                            }

                            var detailedTask = realm.Find<TaskDetails>(Id);
                            if (detailedTask != null)
                            {
                                detailedTask.IsFavorite = IsFavorite;
                            }
                        });
                    }
                    else
                    {
                        // The message is chosen before the revert, so IsFavorite still holds the
                        // value that failed. A failed add therefore shows the adding error, and
                        // then the flag returns to its earlier state.
                        ApplicationBase.Current.ShowToast(IsFavorite ? Resources.ErrorWhileAddingToFavorite : Resources.ErrorWhileRemovingFromFavorite);
                        IsFavorite = !IsFavorite;
                    }
                }));
            }
        }

        private bool _isChecked;
        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                SetPropertyChanged(ref _isChecked, value);
                // Keeps the check icon in step with the selection state.
                CheckImage = _isChecked ? "sm_selected.png" : "sm_empty_circle.png";
            }
        }

        private string _checkImage;
        public string CheckImage
        {
            // Before IsChecked is first assigned, the backing field is empty and the neutral
            // "empty_circle.png" is shown.
            get => !string.IsNullOrWhiteSpace(_checkImage) ? _checkImage : "empty_circle.png";
            set => SetPropertyChanged(ref _checkImage, value);
        }

        // Hide / show Multi choice button
        private bool _showMultiChoiceButton;
        public bool ShowMultiChoiceButton
        {
            get => _showMultiChoiceButton;
            set
            {
                SetPropertyChanged(ref _showMultiChoiceButton, value);
                // Showing or hiding the multi-choice button always clears the selection, which
                // also resets CheckImage to "sm_empty_circle.png".
                IsChecked = false;
            }
        }

        private Command _checkPosition;
        public Command CheckPosition
        {
            get
            {
                return _checkPosition ?? (_checkPosition = new Command(() =>
                {
                    if (Device.RuntimePlatform == "Android")
                    {
                        // Like _isToggled, this lets the next Tapped on Android ignore the tap
                        // that caused the check.
                        _isCheck = true;
                    }

                    IsChecked = !IsChecked;
                    // Sent from ApplicationBase.Current with this card as the argument, after the
                    // toggle, so receivers see the new IsChecked value.
                    MessagingCenter.Send(ApplicationBase.Current, "TaskCheckAction", this);
                }));
            }
        }

        private Command _longPressing;
        public Command LongPressing
        {
            get
            {
                // A long press toggles selection the same way as CheckPosition but sets no Android
                // flag, so the following tap is not suppressed by it.
                return _longPressing ?? (_longPressing = new Command(() =>
                {
                    IsChecked = !IsChecked;
                    MessagingCenter.Send(ApplicationBase.Current, "TaskLongPressingAction", this);
                }));
            }
        }

        private bool _isCheck;
        private Command _tapped;
        public Command Tapped
        {
            get
            {
                return _tapped ?? (_tapped = new Command(() =>
                {
                    // Each tap consumes at most one pending flag, and _isCheck is tested first.
                    // With both flags set, the first tap clears _isCheck and the second clears
                    // _isToggled. Only the third tap is forwarded.
                    if (Device.RuntimePlatform == "Android" && _isCheck)
                    {
                        _isCheck = false;
                        return;
                    }

                    if (Device.RuntimePlatform == "Android" && _isToggled)
                    {
                        _isToggled = false;
                        return;
                    }

                    MessagingCenter.Send(ApplicationBase.Current, "TaskTappedAction", this);
                }));
            }
        }

        #endregion properties

        /// <summary>
        /// Order matters: Name needs DocType and Requisites, and ShortInfo compares against Name.
        /// AuthorFio needs Declarer and AddedFio, ResolutionText needs Arso and Name, and
        /// HtmlDescription needs IsIndependentTask.
        /// </summary>
        protected void FillDocumentViewModel(TaskInfo task)
        {
            Id = task.Id;
            Status = task.Status;
            Arso = task.Arso;
            KeyValue = task.KeyValue;
            KidCopy = task.KidCopy;
            Requisites = task.Caption;
            // DateTimeOffset.MinValue marks a missing plan date; Date is still assigned from it,
            // converted to local time.
            HasDate = task.DocPlanDateOffset != DateTimeOffset.MinValue;
            Date = task.DocPlanDateOffset.LocalDateTime;
            SignType = task.SignType;
            DocType = task.DocType;
            Organization = task.Organization;
            // DocType "Order" with caption "No 5" gives "Order No 5". A blank DocType leaves only
            // the caption.
            Name = (string.IsNullOrWhiteSpace(DocType)) ? Requisites : string.Join(" ", DocType, Requisites);
            // The short text is hidden when it repeats the name or when the task belongs to a case
            // (CaseId > 0).
            ShortInfo = Name == task.DocText || task.CaseId > 0 ? string.Empty : task.DocText;
            IsImmediately = task.IsImportant;
            PrescriptionSubTasksCount = task.ChildCount;
            DoneSubTasksCount = task.ChildDoneCount;
            IsGenerate = task.IsGenerate;
            Performer = task.Performer;
            PerformerId = task.PerformerId;
            PerformerPhoto = task.PerformerPhoto;
            Declarer = task.Declarer;
            DeclarerId = task.DeclarerId;
            DeclarerPhoto = task.DeclarerPhoto;
            AddedFio = task.AddedFio;
            AddedId = task.AddedId;
            AddedPhoto = task.AddedPhoto;
            // The declarer is preferred as author; an empty declarer falls back to the person who
            // added the task.
            AuthorFio = string.IsNullOrEmpty(Declarer) ? AddedFio : Declarer;
            // Both branches yield either DeclarerPhoto or an empty string, so an empty photo ends
            // up as "profile.png" through the setter.
            AuthorPhoto = (string.IsNullOrEmpty(DeclarerPhoto) && string.IsNullOrEmpty(Declarer)) ? string.Empty : DeclarerPhoto;
            // When the record has an Arso and its Name equals the composed Name, the resolution
            // text is blanked to avoid repeating it; otherwise the task's Name is used.
            ResolutionText = !string.IsNullOrEmpty(Arso) && task.Name == Name ? string.Empty : task.Name;
            ResolutionDate = task.DatePlanOffset.LocalDateTime;
            IsResponsible = task.IsResponsible;
            IsAgreement = task.IsAgree;
            NeedApprove = task.NeedApprove;
            NeedComment = task.NeedComment;
            // Only IsRead == 1 counts as read; 0 or any other number marks the task unread.
            IsNotRead = !(task.IsRead == 1);
            IsDocTextHtml = task.IsDocTextHtml;
            Role = task.Role;
            // A task with neither Arso nor KeyValue is independent; its description then comes
            // from HtmlDescript instead of the document's DocTextHtml.
            IsIndependentTask = string.IsNullOrEmpty(Arso) && string.IsNullOrEmpty(KeyValue);
            HtmlDescription = IsIndependentTask ? task.HtmlDescript : task.DocTextHtml;
            HasOrig = task.HasOrig == 1;
            // IsCurrent is computed only on non-tablet, non-Android devices. Elsewhere it keeps
            // its current value, false on a new instance.
            if (Device.Idiom != TargetIdiom.Tablet && Device.RuntimePlatform != "Android")
            {
                IsCurrent = task.Id == Settings.CurrentTaskId;
            }

            CaseId = task.CaseId;
            DateFact = task.DateFactOffset.LocalDateTime;
            IsFavorite = task.IsFavorite;
            IsMy = task.IsMy;
            NeedInitiatorSignature = task.NeedInitiatorSignature;
            HasSignature = task.HasSignature;
            ExternalSource = task.ExternalSource;
        }

        /// <summary>
        /// Mirrors the TaskInfo overload with these differences: the plan date is a DateTime used
        /// without local conversion, and PerformerPhoto, IsMy and ExternalSource are not assigned.
        /// IsDocTextHtml comes from whether DocTextHtml is non-empty, and IsCurrent is also
        /// computed on Android phones.
        /// </summary>
        protected void FillDocumentViewModel(TaskDetails task)
        {
            Id = task.Id;
            Status = task.Status;
            Arso = task.Arso;
            KeyValue = task.KeyValue;
            KidCopy = task.KidCopy;
            Requisites = task.Caption;
            HasDate = task.DocPlanDate != DateTime.MinValue;
            Date = task.DocPlanDate;
            SignType = task.SignType;
            DocType = task.DocType;
            Organization = task.Organization;
            Name = (string.IsNullOrWhiteSpace(DocType)) ? Requisites : string.Join(" ", DocType, Requisites);
            ShortInfo = Name == task.DocText || task.CaseId > 0 ? string.Empty : task.DocText;
            IsImmediately = task.IsImportant;
            PrescriptionSubTasksCount = task.ChildCount;
            DoneSubTasksCount = task.ChildDoneCount;
            IsGenerate = task.IsGenerate;
            Performer = task.Performer;
            PerformerId = task.PerformerId;
            Declarer = task.Declarer;
            DeclarerId = task.DeclarerId;
            DeclarerPhoto = task.DeclarerPhoto;
            AddedFio = task.AddedFio;
            AddedId = task.AddedId;
            AddedPhoto = task.AddedPhoto;
            AuthorFio = string.IsNullOrEmpty(Declarer) ? AddedFio : Declarer;
            AuthorPhoto = (string.IsNullOrEmpty(DeclarerPhoto) && string.IsNullOrEmpty(Declarer)) ? string.Empty : DeclarerPhoto;
            ResolutionText = !string.IsNullOrEmpty(Arso) && task.Name == Name ? string.Empty : task.Name;
            ResolutionDate = task.DatePlanOffset.LocalDateTime;
            IsResponsible = task.IsResponsible;
            IsAgreement = task.IsAgree;
            NeedApprove = task.NeedApprove;
            NeedComment = task.NeedComment;
            IsNotRead = !(task.IsRead == 1);
            IsDocTextHtml = !string.IsNullOrEmpty(task.DocTextHtml);
            Role = task.Role;
            IsIndependentTask = string.IsNullOrEmpty(Arso) && string.IsNullOrEmpty(KeyValue);
            HtmlDescription = IsIndependentTask ? task.HtmlDescript : task.DocTextHtml;
            HasOrig = task.HasOrig == 1;
            if (Device.Idiom != TargetIdiom.Tablet)
            {
                IsCurrent = task.Id == Settings.CurrentTaskId;
            }
            CaseId = task.CaseId;
            DateFact = task.DateFactOffset.LocalDateTime;
            IsFavorite = task.IsFavorite;
            NeedInitiatorSignature = task.NeedInitiatorSignature;
            HasSignature = task.HasSignature;
        }
    }
}
