/*
 * Holds the display and edit state shared by task screens as bindable properties, most of them set
 * through SetPropertyChanged. Several setters also fill companion values. Photo names become URLs
 * with a profile.png fallback, Case sets its name, color and font, Performer copies its name and
 * photo, Status picks a Category label, and HtmlDescription injects a platform font rule. Data
 * comes in through the copy constructor or FillDocumentViewModel, which needs AllUsers filled
 * first so it can resolve Performer. Data goes out through ToTaskInfo, which builds a TaskInfo
 * that names the current user as declarer and adder.
 */
namespace SmartManager.ViewModel
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using Common.CoreStandard;
    using Common.CoreStandard.Helpers;
    using Common.CoreStandard.Model;
    using Common.CoreStandard.Tools;
    using Xamarin.Forms;
    using Model;
    using Properties = SmartManager.Properties;

    public class TaskViewModelBase : DetailViewModel
    {
        public TaskViewModelBase()
        {
        }

        /// <summary>
        /// Copies values one at a time through the setters, so derived values such as
        /// AuthorPhotoUrl, DeclarerPhotoUrl, CaseName and Category are worked out again.
        /// Collections and other reference objects are shared with the source, not cloned.
        /// HasSignature, NeedInitiatorSignature, HasAttachments, AllUsers, DetailListItems, Form,
        /// ExternalSource, BusinessObjectKeys and the attachment-type dictionary are not copied and
        /// keep their defaults.
        /// </summary>
        public TaskViewModelBase(TaskViewModelBase vm)
        {
            Id = vm.Id;
            Arso = vm.Arso;
            KeyValue = vm.KeyValue;
            KidCopy = vm.KidCopy;
            Requisites = vm.Requisites;
            Name = vm.Name;
            ShortInfo = vm.ShortInfo;
            AuthorFio = vm.AuthorFio;
            AuthorPhoto = vm.AuthorPhoto;
            Declarer = vm.Declarer;
            DeclarerId = vm.DeclarerId;
            DeclarerPhoto = vm.DeclarerPhoto;
            AddedId = vm.AddedId;
            AddedFio = vm.AddedFio;
            AddedPhoto = vm.AddedPhoto;
            Case = vm.Case;
            Performer = vm.Performer;
            // Comes after Performer, so the source's stored name and photo replace whatever the
            // Performer setter filled in, even when Performer is null.
            PerformerName = vm.PerformerName;
            PerformerPhoto = vm.PerformerPhoto;
            CoExecutors = vm.CoExecutors;
            HasCoExecutors = vm.HasCoExecutors;
            Observers = vm.Observers;
            HasObservers = vm.HasObservers;
            Attachments = vm.Attachments;
            RelatedDocument = vm.RelatedDocument;
            Performers = vm.Performers;
            Comments = vm.Comments;
            ResolutionText = vm.ResolutionText;
            ResolutionDescription = vm.ResolutionDescription;
            DatePlan = vm.DatePlan;
            DateAdd = vm.DateAdd;
            DateFact = vm.DateFact;
            ButtonText = vm.ButtonText;
            IsGenerate = vm.IsGenerate;
            IsNotRead = vm.IsNotRead;
            HtmlDescription = vm.HtmlDescription;
            Status = vm.Status;
            SignType = vm.SignType;
            DocType = vm.DocType;
            NeedApprove = vm.NeedApprove;
            NeedComment = vm.NeedComment;
            IsDocTextHtml = vm.IsDocTextHtml;
            Role = vm.Role;
            IsIndependentTask = vm.IsIndependentTask;
            ParentTask = vm.ParentTask;
        }

        /// <summary>
        /// A plain auto-property that does not go through SetPropertyChanged, unlike most
        /// properties here.
        /// </summary>
        public int Id { get; set; }

        private string _arso;
        public string Arso
        {
            get => _arso;
            set => SetPropertyChanged(ref _arso, value);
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

        private string _keyValue;
        public string KeyValue
        {
            get => _keyValue;
            set => SetPropertyChanged(ref _keyValue, value);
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

        private string _name;
        public string Name
        {
            get => _name;
            set => SetPropertyChanged(ref _name, value);
        }

        private string _shortInfo;
        public string ShortInfo
        {
            get => _shortInfo;
            set => SetPropertyChanged(ref _shortInfo, value);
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
            // Stores the raw name directly, then fills AuthorPhotoUrl. A null or empty value gives
            // the bundled profile.png, and any other value is passed through GetContentFileUrl.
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

        private string _declarerPhoto;
        public string DeclarerPhoto
        {
            get => _declarerPhoto;
            // Uses the same rule as AuthorPhoto, but DeclarerPhotoUrl is a plain auto-property, so
            // the URL is set without SetPropertyChanged.
            set
            {
                _declarerPhoto = value;
                DeclarerPhotoUrl = string.IsNullOrEmpty(value) ? "profile.png" : value.GetContentFileUrl();
            }
        }

        public string DeclarerPhotoUrl { get; set; }

        public string DeclarerColor => "#949AA5";

        private string _addedId;
        public string AddedId
        {
            get => _addedId;
            set => SetPropertyChanged(ref _addedId, value);
        }

        private string _addedFio;
        public string AddedFio
        {
            get => _addedFio;
            set => SetPropertyChanged(ref _addedFio, value);
        }

        public string AddedColor => "#949AA5";

        private string _addedPhoto;
        public string AddedPhoto
        {
            get => _addedPhoto;
            // Same photo-to-URL rule as DeclarerPhoto, writing the plain AddedPhotoUrl property.
            set
            {
                _addedPhoto = value;
                AddedPhotoUrl = string.IsNullOrEmpty(value) ? "profile.png" : value.GetContentFileUrl();
            }
        }

        public string AddedPhotoUrl { get; set; }

        private Case _case;
        public Case Case
        {
            get => _case;
            // After storing the case, fills the three display fields. A case shows its Name in
            // bold black, and null shows the NotSpecified text in plain gray. The field defaults
            // below match the null branch, so an unset Case looks the same as a null one.
            set
            {
                SetPropertyChanged(ref _case, value);
                if (value != null)
                {
                    CaseName = value.Name;
                    CaseColor = Color.Black;
                    CaseFontAttributes = FontAttributes.Bold;
                }
                else
                {
                    CaseName = Properties.Resources.NotSpecified;
                    CaseColor = Color.Gray;
                    CaseFontAttributes = FontAttributes.None;
                }
            }
        }

        private string _caseName = Properties.Resources.NotSpecified;
        public string CaseName
        {
            get => _caseName;
            set => SetPropertyChanged(ref _caseName, value);
        }

        private Color _caseColor = Color.Gray;
        public Color CaseColor
        {
            get => _caseColor;
            set => SetPropertyChanged(ref _caseColor, value);
        }

        private FontAttributes _caseFontAttributes;
        public FontAttributes CaseFontAttributes
        {
            get => _caseFontAttributes;
            set => SetPropertyChanged(ref _caseFontAttributes, value);
        }

        private User _performer;
        public virtual User Performer
        {
            get => _performer;
            // A null performer leaves PerformerName and PerformerPhoto unchanged, so the previous
            // name and photo stay in place.
            set
            {
                SetPropertyChanged(ref _performer, value);
                if (value != null)
                {
                    PerformerName = value.Name;
                    PerformerPhoto = value.PhotoUrl;
                }
            }
        }

        private string _performerName;
        public string PerformerName
        {
            get => _performerName;
            set => SetPropertyChanged(ref _performerName, value);
        }

        private string _performerPhoto;
        public string PerformerPhoto
        {
            get => _performerPhoto;
            set => SetPropertyChanged(ref _performerPhoto, value);
        }

        private ObservableCollection<User> _coExecutors = new ObservableCollection<User>();
        /// <summary>
        /// Virtual so derived view models can override it; ToTaskInfo treats a null value as an
        /// empty collection.
        /// </summary>
        public virtual ObservableCollection<User> CoExecutors
        {
            get => _coExecutors;
            set => SetPropertyChanged(ref _coExecutors, value);
        }

        private bool _hasCoExecutors;
        public bool HasCoExecutors
        {
            get => _hasCoExecutors;
            set => SetPropertyChanged(ref _hasCoExecutors, value);
        }

        private ObservableCollection<User> _observers = new ObservableCollection<User>();
        public virtual ObservableCollection<User> Observers
        {
            get => _observers;
            set => SetPropertyChanged(ref _observers, value);
        }

        private bool _hasObservers;
        public bool HasObservers
        {
            get => _hasObservers;
            set => SetPropertyChanged(ref _hasObservers, value);
        }

        private ObservableCollectionFast<AttachmentViewModel> _attachments = new ObservableCollectionFast<AttachmentViewModel>();
        public ObservableCollectionFast<AttachmentViewModel> Attachments
        {
            get => _attachments;
            set => SetPropertyChanged(ref _attachments, value);
        }


        private bool _hasAttachments;
        public bool HasAttachments
        {
            get => _hasAttachments;
            set => SetPropertyChanged(ref _hasAttachments, value);
        }

        /// <summary>
        /// Starts as an empty AttachmentViewModel rather than null.
        /// </summary>
        private AttachmentViewModel _relatedDocument = new AttachmentViewModel();
        public AttachmentViewModel RelatedDocument
        {
            get => _relatedDocument;
            set => SetPropertyChanged(ref _relatedDocument, value);
        }

        private ObservableCollectionFast<User> _allUsers = new ObservableCollectionFast<User>();
        public ObservableCollectionFast<User> AllUsers
        {
            get => _allUsers;
            set => SetPropertyChanged(ref _allUsers, value);
        }

        /// <summary>
        /// Unlike the collections around it, this one has no initializer and is null until
        /// assigned.
        /// </summary>
        private ObservableCollectionFast<ResolutionPerformerViewModel> _performers;
        public ObservableCollectionFast<ResolutionPerformerViewModel> Performers
        {
            get => _performers;
            set => SetPropertyChanged(ref _performers, value);
        }

        private ObservableCollectionFast<CommentViewModel> _comments = new ObservableCollectionFast<CommentViewModel>();
        public ObservableCollectionFast<CommentViewModel> Comments
        {
            get => _comments;
            set => SetPropertyChanged(ref _comments, value);
        }

        private ObservableCollectionFast<DetailViewModel> _detailListItems = new ObservableCollectionFast<DetailViewModel>();
        public ObservableCollectionFast<DetailViewModel> DetailListItems
        {
            get => _detailListItems;
            set => SetPropertyChanged(ref _detailListItems, value);
        }

        private string _resolutionText;
        public virtual string ResolutionText
        {
            get => _resolutionText;
            set => SetPropertyChanged(ref _resolutionText, value);
        }

        private string _resolutionDescription;
        public virtual string ResolutionDescription
        {
            get => _resolutionDescription;
            set => SetPropertyChanged(ref _resolutionDescription, value);
        }

        private DateTime _datePlan;
        public virtual DateTime DatePlan
        {
            get => _datePlan;
            set => SetPropertyChanged(ref _datePlan, value);
        }

        private DateTime _dateAdd;
        public DateTime DateAdd
        {
            get => _dateAdd;
            set => SetPropertyChanged(ref _dateAdd, value);
        }

        private DateTime _dateFact;
        public DateTime DateFact
        {
            get => _dateFact;
            set => SetPropertyChanged(ref _dateFact, value);
        }

        private string _buttonText;
        public string ButtonText
        {
            get => _buttonText;
            set => SetPropertyChanged(ref _buttonText, value);
        }

        public event EventHandler<EventArgs> CoExecutorClicked;
        /// <summary>
        /// Raises CoExecutorClicked with a null sender and EventArgs.Empty.
        /// </summary>
        protected virtual void OnCoExecutorClicked(EventArgs e)
        {
            CoExecutorClicked?.Invoke(null, EventArgs.Empty);
        }

        public event EventHandler<EventArgs> ObserverClicked;
        protected virtual void OnObserverClicked(EventArgs e)
        {
            ObserverClicked?.Invoke(null, EventArgs.Empty);
        }

        private Command _coExecutorActionCommand;
        /// <summary>
        /// The command raises CoExecutorClicked directly rather than calling OnCoExecutorClicked,
        /// so an override of that method does not run when the command fires.
        /// </summary>
        public Command CoExecutorActionCommand
        {
            // Created on first read and cached, so every later read returns the same Command
            // instance.
            get
            {
                return _coExecutorActionCommand ??
                       (_coExecutorActionCommand = new Command (async () => 
                       {
                           CoExecutorClicked?.Invoke(null, EventArgs.Empty);
                       } ));
            }
        }

        private Command _observerActionCommand;
        /// <summary>
        /// Same create-once pattern as CoExecutorActionCommand, raising ObserverClicked directly.
        /// </summary>
        public Command ObserverActionCommand
        {
            get
            {
                return _observerActionCommand ??
                       (_observerActionCommand = new Command (async () => 
                       {
                           ObserverClicked?.Invoke(null, EventArgs.Empty);
                       }));
            }
        }

        private bool _isGenerate;
        public bool IsGenerate
        {
            get => _isGenerate;
            set => SetPropertyChanged(ref _isGenerate, value);
        }

        private bool _isNotRead;
        public bool IsNotRead
        {
            get => _isNotRead;
            set => SetPropertyChanged(ref _isNotRead, value);
        }

        private string _htmlDescription;
        public string HtmlDescription
        {
            get => _htmlDescription;
            set
            {      
                // Finds the first <style> tag, ignoring case, and inserts a font-family rule right
                // after it; the offset 7 is the length of "<style>". Because headIndex must be
                // above zero, a value that starts with <style> or has no such tag is stored
                // unchanged. Example: "<html><style>p{}" has the tag at index 6, so on non-iOS
                // devices it becomes "<html><style>body, p, h1, td { font-family: Roboto
                // !important;} p{}".
                if (!string.IsNullOrEmpty(value))
                {
                    int headIndex = value.IndexOf("<style>", StringComparison.InvariantCultureIgnoreCase);

                    if (headIndex > 0)
                    {
                        string fontName = Device.RuntimePlatform == Device.iOS ? "HelveticaNeue" : "Roboto";
                        value = value.Insert(headIndex+7, $"body, p, h1, td {{ font-family: {fontName} !important;}} ");
                    }
                }

                SetPropertyChanged(ref _htmlDescription, value);
            }
        }

        private string _status;
        public string Status
        {
            get => _status;
            set
            {
                SetPropertyChanged(ref _status, value);
                // Maps the status code to a Category label: "+" gives DonePerformed, "*" gives
                // InWork and "?" gives Project. Every other value, including null or empty, gives
                // InPlan.
                switch (value)
                {
                    case "+": Category = Properties.Resources.DonePerformed; break;
                    case "*": Category = Properties.Resources.InWork; break;
                    case "?": Category = Properties.Resources.Project; break;
                    default: Category = Properties.Resources.InPlan; break;
                }
            }
        }

        private string _category;
        public string Category
        {
            get => _category;
            set => SetPropertyChanged(ref _category, value);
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

        private bool _isIndependentTask;
        public bool IsIndependentTask
        {
            get => _isIndependentTask;
            set => SetPropertyChanged(ref _isIndependentTask, value);
        }

        /// <summary>
        /// Starts as an empty TaskInfo; the copy constructor and FillDocumentViewModel replace it
        /// with the source's value.
        /// </summary>
        private TaskInfo _parentTask = new TaskInfo();
        public TaskInfo ParentTask
        {
            get => _parentTask;
            set => SetPropertyChanged(ref _parentTask, value);
        }

        private Model.FormInitializationResult _form;
        public Model.FormInitializationResult Form
        {
            get => _form;
            set => SetPropertyChanged(ref _form, value);
        }

        private string _externalSource;
        public string ExternalSource
        {
            get => _externalSource;
            set => SetPropertyChanged(ref _externalSource, value);
        }

        private ObservableCollectionFast<BusinessObjectKeyViewModel> _businessObjectKeys = new ObservableCollectionFast<BusinessObjectKeyViewModel>();
        public ObservableCollectionFast<BusinessObjectKeyViewModel> BusinessObjectKeys
        {
            get => _businessObjectKeys;
            set => SetPropertyChanged(ref _businessObjectKeys, value);
        }

        /// <summary>
        /// A public field rather than a bindable property, and the copy constructor does not carry
        /// it over.
        /// </summary>
        public Dictionary<int, List<AttachmentType>> AttachmentsTypesByBusinessObjectKey = new Dictionary<int, List<AttachmentType>>();

        /// <summary>
        /// Loads a TaskDetails record into the properties. The order matters because later steps
        /// read values set earlier: Name comes before ShortInfo and ResolutionText, the Declarer
        /// fields before the author fields, and Arso and KeyValue before the independence checks.
        /// </summary>
        protected void FillDocumentViewModel(TaskDetails task)
        {
            Id = task.Id;
            Status = task.Status;
            Arso = task.Arso;
            KeyValue = task.KeyValue;
            KidCopy = task.KidCopy;
            Requisites = task.Caption;
            SignType = task.SignType;
            DocType = task.DocType;
            // When DocType has text it is joined to Caption with a space, so DocType "Order" and
            // Caption "No 5" give "Order No 5". A blank DocType leaves only the Caption.
            Name = string.IsNullOrWhiteSpace(task.DocType) ? task.Caption : string.Join(" ", task.DocType, task.Caption);
            // ShortInfo is empty when DocText equals the composed Name, and is DocText otherwise.
            ShortInfo = Name == task.DocText ? string.Empty : task.DocText;
            IsGenerate = task.IsGenerate;
            // The performer name first comes from the task text. If AllUsers has entries and one
            // matches PerformerId, the Performer setter replaces the name with that user's Name
            // and sets PerformerPhoto. If AllUsers is empty or nothing matches, the text name
            // stays.
            PerformerName = task.Performer;
            if (AllUsers != null && AllUsers.Count > 0)
                Performer = AllUsers.FirstOrDefault(u => u.Id == task.PerformerId);
            Declarer = task.Declarer;
            DeclarerId = task.DeclarerId;
            DeclarerPhoto = task.DeclarerPhoto;
            AddedFio = task.AddedFio;
            AddedId = task.AddedId;
            AddedPhoto = task.AddedPhoto;
            // Falls back to AddedFio when Declarer is null or empty.
            AuthorFio = string.IsNullOrEmpty(Declarer) ? AddedFio : Declarer;
            // Unless both DeclarerPhoto and Declarer are empty, the author photo is DeclarerPhoto,
            // even when AuthorFio fell back to AddedFio. An empty photo ends up as profile.png
            // through the AuthorPhoto setter.
            AuthorPhoto = string.IsNullOrEmpty(DeclarerPhoto) && string.IsNullOrEmpty(Declarer) ? string.Empty : DeclarerPhoto;
            // ResolutionText is empty when the task has an Arso and task.Name equals the composed
            // Name; otherwise it is task.Name.
            ResolutionText = !string.IsNullOrEmpty(Arso) && task.Name == Name ? string.Empty : task.Name;
            // All three offsets are converted to the device's local time.
            DatePlan = task.DatePlanOffset.LocalDateTime;
            DateAdd = task.DateAddOffset.LocalDateTime;
            DateFact = task.DateFactOffset.LocalDateTime;
            NeedApprove = task.NeedApprove;
            NeedComment = task.NeedComment;
            // Any IsRead value other than 1 marks the task as unread.
            IsNotRead = task.IsRead != 1;
            // True whenever the record carries any DocTextHtml text.
            IsDocTextHtml = !string.IsNullOrEmpty(task.DocTextHtml);
            Role = task.Role;
            // A task with neither Arso nor KeyValue counts as independent and takes its HTML from
            // HtmlDescript; otherwise it shows DocTextHtml. The value goes through the
            // HtmlDescription setter, so the font rule is injected.
            IsIndependentTask = string.IsNullOrEmpty(Arso) && string.IsNullOrEmpty(KeyValue);
            HtmlDescription = (string.IsNullOrEmpty(Arso) && string.IsNullOrEmpty(KeyValue) ? task.HtmlDescript : task.DocTextHtml);
            ParentTask = task.ParentTask;
        }

        /// <summary>
        /// Builds a new TaskInfo from the current state. The current user from Settings becomes
        /// both declarer and adder, whatever Declarer and Added fields were loaded. Status and
        /// HtmlDescript are empty, IsRead is 0, IsGenerate is false, and HasOrig and HasComm are 1
        /// or 0 depending on whether Attachments and Comments have items. Performer must be set,
        /// because its Id and Name are read directly.
        /// </summary>
        public TaskInfo ToTaskInfo()
        {
            var taskInfo = new TaskInfo
            {
                Id = Id,
                Name = ResolutionText,
                Descript = ResolutionDescription,
                HtmlDescript = string.Empty,
                DeclarerId = Helpers.Settings.CurrentUser.Id,
                Declarer = Helpers.Settings.CurrentUser.Name,
                DeclarerPhoto = Helpers.Settings.CurrentUser.PhotoName,
                PerformerId = Performer.Id,
                Performer = Performer.Name,
                DatePlan = DatePlan,
                DateAdd = DateAdd,
                Status = string.Empty,
                SignType = SignType,
                IsMy = Performer.Id == Helpers.Settings.CurrentUser.Id,
                IsGenerate = false,
                NeedApprove = NeedApprove,
                NeedComment = NeedComment,
                Arso = Arso,
                KeyValue = KeyValue,
                KidCopy = KidCopy,
                HasOrig = Attachments != null && Attachments.Count > 0 ? 1 : 0,
                HasComm = Comments != null && Comments.Count > 0 ? 1 : 0,
                AddedId = Helpers.Settings.CurrentUser.Id,
                AddedFio = Helpers.Settings.CurrentUser.Name,
                AddedPhoto = Helpers.Settings.CurrentUser.PhotoName,
                DateFact = DateFact,
                IsRead = 0,
                Caption = Requisites,
                DocText = ResolutionDescription, 
                IsDocTextHtml = IsDocTextHtml,
                DocType = DocType  
            };

            // A set Case adds its Id and replaces the Caption taken from Requisites with the Case
            // resource text, a period and a space, followed by the case name.
            if (Case != null)
            {
                taskInfo.CaseId = Case.Id;
                taskInfo.Caption = $"{Properties.Resources.Case}. {Case.Name}";
            }

            // Co-executors are added before observers, and a null collection counts as empty.
            var participants = new List<Participant>();
            foreach (var co in CoExecutors ?? new ObservableCollection<User>())
                participants.Add(new Participant(co.Id, co.Name, "COEXECUTOR"));

            foreach (var obs in Observers ?? new ObservableCollection<User>())
                participants.Add(new Participant(obs.Id, obs.Name, "OBSERVER"));

            // Adds to the new TaskInfo's Participants without creating it, so this step depends on
            // TaskInfo starting with a non-null collection.
            foreach (var p in participants)
                taskInfo.Participants.Add(p);

            return taskInfo;
        }
    }
}
