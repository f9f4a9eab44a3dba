/*
 * Wraps one Process record as a bindable view model for process lists and edit screens. The
 * constructors copy the record's fields, and ProcessProperties, when given, adds access rights,
 * field definitions, methods and QR and reserve flags. MenuActions builds the swipe or "more" menu
 * lazily from those rights, OpenType, network reachability and the process methods, and
 * MoreButtonVisible reads it. Commands do no work themselves: they post MessagingCenter messages
 * with this view model as sender, and most of them add Type to the message name so only
 * subscribers for that process type react. Equality and hashing depend only on Id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.CoreStandard;
using Common.CoreStandard.Tools;
using Common.CoreStandard.ViewModel;
using WmsStandard.Helpers;
using static WmsStandard.Helpers.Settings;
using WmsStandard.Model;
using WmsStandard.Resources;
using WmsStandard.Tools;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;

namespace WmsStandard.ViewModel
{
    public class ProcessViewModel : BaseViewModel, ITimeEntity, IProcess, ICellarItem
	{
		private bool _isSelected;

        public enum Direction
        {
            Forward = 0,
            BackWard = 1
        };

		private static readonly Color _selectedColor = Color.MediumAquamarine;
		private static readonly Color _unselectedColor = Color.Transparent;

		private Color _backgroundColor = _unselectedColor;
		public Color BackgroundColor
		{
			get { return _backgroundColor; }
			set { SetPropertyChanged(ref _backgroundColor, value, nameof(BackgroundColor)); }
		}
		/// <summary>
		/// Bindings see the selection through BackgroundColor, which the setter switches between
		/// the two static colors; the setter raises no change notification for IsSelected itself.
		/// </summary>
		public bool IsSelected
		{
			get { return _isSelected; }
			set
			{
			    _isSelected = value;

                BackgroundColor = value ? _selectedColor : _unselectedColor;
            }
		}

		/// <summary>
		/// Computed on every read: 14 on tablets, 7 otherwise.
		/// </summary>
		public int CustomRowSpacing
		{
			get
			{
				if (Common.CoreStandard.ApplicationBase.Current.IsTablet)
					return 14;
				else
					return 7;
			}
		}

		public Dictionary<string, string> TabImages = new Dictionary<string, string>();

		private int _openType;

		public int OpenType
		{
			get { return _openType; }
			set { SetPropertyChanged(ref _openType, value, nameof(OpenType)); }
		}

		private string _id;

		public string Id
		{
			get { return _id; }
			set { SetPropertyChanged(ref _id, value, nameof(Id)); }
		}

        /// <summary>
        /// Copied from the process by the constructor; it has no change notification.
        /// </summary>
        public string KeyValue { get; set; }

        private string _description;

		public string Description
		{
			get { return _description; }
			set { SetPropertyChanged(ref _description, value, nameof(Description)); }
		}

		/// <summary>
		/// Read by GetFieldByRowAndColumn, which matches entries on their ColumnIndex and RowIndex.
		/// </summary>
		private List<FieldDescriptionInGrid> _descriptionInGrid = new List<FieldDescriptionInGrid>();
		public List<FieldDescriptionInGrid> DescriptionInGrid
		{
			get { return _descriptionInGrid; }
			set { SetPropertyChanged(ref _descriptionInGrid, value, nameof(DescriptionInGrid)); }
		}

		private string _type;

		public string Type
		{
			get { return _type; }
			set { SetPropertyChanged(ref _type, value, nameof(Type)); }
		}

		/// <summary>
		/// Holds the same dictionary instance as the process it came from, so changes through
		/// either object are seen by both.
		/// </summary>
		public Dictionary<string, object> AdditionalKeys { get; set; }
		public bool NeedSaveConfirmation { get; set; }

		private string _qrCode;

		public string QrCode
		{
			get { return _qrCode; }
			set { SetPropertyChanged(ref _qrCode, value, nameof(QrCode)); }
		}

		private string _stripHexColor;

		public string StripHexColor
		{
			get { return _stripHexColor; }
			set { SetPropertyChanged(ref _stripHexColor, value, nameof(StripHexColor)); }
		}

		private string _searchText;

		public string SearchText
		{
			get { return _searchText; }
			set { SetPropertyChanged(ref _searchText, value, nameof(SearchText)); }
		}

		private List<Item> _items;

		public List<Item> Items
		{
			get { return _items; }
			set { SetPropertyChanged(ref _items, value, nameof(Items)); }
		}

		private ObservableCollectionFast<ItemViewModel> _itemCollection = new ObservableCollectionFast<ItemViewModel>();

		public ObservableCollectionFast<ItemViewModel> ItemCollection
		{
			get { return _itemCollection; }
			set { SetPropertyChanged(ref _itemCollection, value, nameof(ItemCollection)); }
		}


		/// <summary>
		/// The constructor replaces a null process Content with an empty dictionary, so code
		/// reading Content does not need a null check.
		/// </summary>
		private ObservableDictionary<string, object> _content = new ObservableDictionary<string, object>();
		public ObservableDictionary<string, object> Content
		{
			get { return _content; }
			set { SetPropertyChanged(ref _content, value, nameof(Content)); }
		}

		private Dictionary<object, object> _autoCompleteContent = new Dictionary<object, object>();
		public Dictionary<object, object> AutoCompleteContent
		{
			get { return _autoCompleteContent; }
			set { SetPropertyChanged(ref _autoCompleteContent, value, nameof(AutoCompleteContent)); }
		}

		/// <summary>
		/// Keys are the field alias upper-cased, or the field code upper-cased when there is no
		/// alias, so lookups must use upper-case keys.
		/// </summary>
		private Dictionary<string, ContentField> _contentFields = new Dictionary<string, ContentField>();

		public Dictionary<string, ContentField> ContentFields
		{
			get { return _contentFields; }
			set { SetPropertyChanged(ref _contentFields, value, nameof(ContentFields)); }
		}

		private AccessParams _accessParams;

		public AccessParams AccessParams
		{
			get { return _accessParams; }
			set { SetPropertyChanged(ref _accessParams, value, nameof(AccessParams)); }
		}

	    /// <summary>
	    /// Maps the localized menu caption to an action code, which is either a SwipeButtonType
	    /// name or a process method Code.
	    /// </summary>
	    private readonly Dictionary<string, string> _menuActions = new Dictionary<string, string>();
        public Dictionary<string, string> MenuActions
        {
            get
            {
                // The menu is built only once. After any entry is added, later reads return it
                // unchanged even if rights or reachability change. While AccessParams is null, the
                // empty dictionary is returned, and if no entry qualifies the build runs again on
                // the next read.
                if (_menuActions.Any() || AccessParams == null)
                    return _menuActions;

                //fix: open or edit, for new process building with built-in characteristick-positions form
                if (OpenType == 1)
                {
                    // With no item properties there are no positions to show, so OpenType 1 offers
                    // Edit; otherwise it offers OpenPositions.
                    if (ProcessItemProperties == null || ProcessItemProperties.Count == 0)
                        _menuActions.Add(WmsResources.Edit, nameof(SwipeButtonType.Edit));
                    else
                        _menuActions.Add(WmsResources.OpenPositions, nameof(SwipeButtonType.OpenPositions));
                }

                // Dictionary.Add throws on a duplicate key, so Edit is skipped when the OpenType 1
                // branch already added it.
                if (AccessParams.CanEdit && !_menuActions.ContainsKey(WmsResources.Edit))
                    _menuActions.Add(WmsResources.Edit, nameof(SwipeButtonType.Edit));
                if (AccessParams.CanDelete)
                    _menuActions.Add(WmsResources.Delete, nameof(SwipeButtonType.Delete));

                // Attachment actions need the network, and OCR is offered only together with the
                // ability to add attachments.
                if (AccessParams.CanAddAttachment && ApplicationBase.IsConstrainedNetworkReachable)
                {
                    _menuActions.Add(WmsResources.AddPhoto, nameof(SwipeButtonType.AddPhoto));
                    _menuActions.Add(WmsResources.AttachAttachment, nameof(SwipeButtonType.ChooseFile));
                    if (AccessParams.OpticalCharacterRecognition)
                        _menuActions.Add(WmsResources.RecognizeImage, nameof(SwipeButtonType.RecognizePhoto));
                }

                if (AccessParams.CanViewAttachment && ApplicationBase.IsConstrainedNetworkReachable)
                    _menuActions.Add(WmsResources.ViewAttachments, nameof(SwipeButtonType.ViewAttachment));

                // Only methods not meant for multi-choice are listed, in SortOrder. If two share a
                // name, the one with the lower SortOrder wins: Approve with SortOrder 1 and
                // Approve with SortOrder 2 keep the first one's Code. A method named like a
                // caption already present is skipped.
                if (Methods.Any() && ApplicationBase.IsConstrainedNetworkReachable)
                {
                    foreach (var method in Methods
                            .Where(m => m.AvailableInMultiChoice == false)
                            .OrderBy(m => m.SortOrder)
                        )
                    {
                        if(!_menuActions.ContainsKey(method.Name))
                    	    _menuActions.Add(method.Name, method.Code);
                    }
                }

                return _menuActions;
            }
        }

	    private List<Method> _method = new List<Method>();
        public List<Method> Methods
        {
            // Stores an empty list when the field is null, so setting Methods to null still lets
            // MenuActions call Any() safely.
            get { return _method ?? (_method = new List<Method>()); }
            set { SetPropertyChanged(ref _method, value, nameof(Methods)); }
        }

		private bool _showMultiChoiceButton;

		/// <summary>
		/// Each assignment clears IsChecked, which also resets CheckImage to the empty circle.
		/// </summary>
		public bool ShowMultiChoiceButton
		{
			get { return _showMultiChoiceButton; }
			set
			{
				SetPropertyChanged(ref _showMultiChoiceButton, value, nameof(ShowMultiChoiceButton));
				IsChecked = false;
			}
		}

		private bool _isChecked;

		public bool IsChecked
		{
			get { return _isChecked; }
			set
			{
				SetPropertyChanged(ref _isChecked, value, nameof(IsChecked));
				// Keeps the check icon in step with the checked state.
				CheckImage = IsChecked ? "ok_green.png" : "empty_circle.png";
			}
		}


		private string _checkImage;

		public string CheckImage
		{
			get
			{
				// Before IsChecked is first set, the empty circle is shown.
				return string.IsNullOrWhiteSpace(_checkImage)
					? "empty_circle.png"
					: _checkImage;
			}

			set { SetPropertyChanged(ref _checkImage, value, nameof(CheckImage)); }
		}

		private bool _moreButtonVisible;

		public bool MoreButtonVisible
		{
			get
			{
				// Recomputed from MenuActions on every read, which also triggers the lazy menu
				// build. A value passed to the setter lasts only until the next read.
				_moreButtonVisible = MenuActions.Any();
				return _moreButtonVisible;
			}
			set { SetPropertyChanged(ref _moreButtonVisible, value, nameof(MoreButtonVisible)); }
		}

		private bool _isSync;

		public bool IsSync
		{
			get { return _isSync; }
			set { SetPropertyChanged(ref _isSync, value, nameof(IsSync)); }
		}

		private bool _syncButtonVisible;

		public bool SyncButtonVisible
		{
			get
			{
				// Hidden only when the network is reachable and the process is synced; in every
				// other case the button shows.
				_syncButtonVisible = !ApplicationBase.IsConstrainedNetworkReachable || !IsSync;
				return _syncButtonVisible;
			}
			set { SetPropertyChanged(ref _syncButtonVisible, value, nameof(SyncButtonVisible)); }
		}

		private ImageSource _syncImageChoice;

		public ImageSource SyncImageChoice
		{
			get
			{
				// Offline, the icon is green for synced and grey for unsynced. Online and
				// unsynced, it is grey. Online and synced, the last stored value is returned
				// unchanged, which is null if nothing was ever assigned.
				if (!ApplicationBase.IsConstrainedNetworkReachable)
					_syncImageChoice = IsSync ? "sync_green.png" : "sync_grey.png";
				else if(!IsSync) 
                    _syncImageChoice = "sync_grey.png";
	    
				return _syncImageChoice;
			}
			set { SetPropertyChanged(ref _syncImageChoice, value, nameof(SyncImageChoice)); }
		}

		private bool _isReadOnly;
		public bool IsReadOnly
		{
			get { return _isReadOnly; }
			set { SetPropertyChanged(ref _isReadOnly, value, nameof(IsReadOnly)); }
		}

		private bool _canReserve;
		public bool CanReserve
		{
			get { return _canReserve; }
			set { SetPropertyChanged(ref _canReserve, value, nameof(CanReserve)); }
		}
		
		private bool _canScanQr;
		public bool CanScanQr
		{
			get { return _canScanQr; }
			set { SetPropertyChanged(ref _canScanQr, value, nameof(CanScanQr)); }
		}

        private bool _inputQr;
		public bool InputQr
		{
			get { return _inputQr; }
			set { SetPropertyChanged(ref _inputQr, value, nameof(InputQr)); }
		}

		private DateTime _time;

		public DateTime Time
		{
			get { return _time; }
			set { SetPropertyChanged(ref _time, value, nameof(Time)); }
		}


		private EditMode _editMode;

		public EditMode EditMode
		{
			get { return _editMode; }
			set
			{
				SetPropertyChanged(ref _editMode, value, nameof(EditMode));

				// Fills the save button caption and icon for the new mode. UWP gets the save icon
				// and other platforms the accept icon, while Delete always uses the cancel icon.
				// Any other mode leaves caption and icon unchanged.
				switch (EditMode)
				{
					case EditMode.Add:
						EditButtonText = WmsResources.AddDocument;
						EditIconName = Device.RuntimePlatform == "UWP" ? "ic_save_white.png" : "accept_white.png";
						break;
					case EditMode.Edit:
						EditButtonText = WmsResources.SaveDocument;
						EditIconName = Device.RuntimePlatform == "UWP" ? "ic_save_white.png" : "accept_white.png";
						break;
					case EditMode.MultiEdit:
						EditButtonText = WmsResources.EditPosition;
						EditIconName = Device.RuntimePlatform == "UWP" ? "ic_save_white.png" : "accept_white.png";
						break;
					case EditMode.Delete:
						EditButtonText = WmsResources.DeleteDocument;
						EditIconName = "cancel.png";
						break;
				}
			}
		}

		private Dictionary<string, ProcessItemProperties> _processItemProperties = new Dictionary<string, ProcessItemProperties>();

		public Dictionary<string, ProcessItemProperties> ProcessItemProperties
		{
			get { return _processItemProperties; }
			set { SetPropertyChanged(ref _processItemProperties, value, nameof(ProcessItemProperties)); }
		}

		private string _editButtonText;

		public string EditButtonText
		{
			get { return _editButtonText; }
			set { SetPropertyChanged(ref _editButtonText, value, nameof(EditButtonText)); }
		}

		private string _editIconName;

		public string EditIconName
		{
			get { return _editIconName; }
			set { SetPropertyChanged(ref _editIconName, value, nameof(EditIconName)); }
		}

		private Command _openProcess;

		public Command OpenProcess
		{
			get
			{
				return _openProcess ?? (_openProcess = new Command(openProcess =>
				{
					// отключен переход в процесс
					if (Settings.IsDisableOpenProcess && Device.RuntimePlatform == "UWP")
						return;

					// Without item properties the process always opens in the edit page. Otherwise
					// OpenType 0 opens the process and any other value opens the edit page.
					if (ProcessItemProperties == null || ProcessItemProperties.Count == 0)
						// send to edit process page
						MessagingCenter.Send(this, Tools.Messages.EditProcess);
					else
						MessagingCenter.Send(this, OpenType == 0
							? Tools.Messages.OpenProcess
							: Tools.Messages.EditProcess);
				}));
			}
		}

		private Command _longPressedCommand;

		public Command LongPressedCommand
		{
			get
			{
				return _longPressedCommand ?? (_longPressedCommand = new Command(longPressedCommand =>
				{
					// The sender is this view model, so subscribers can read the pressed process
					// from the message.
					MessagingCenter.Send(this, wrapMessageForProcessType(Tools.Messages.MultiSelectionModeState));
				}));
			}
		}

		private Command _checkAllPositions;

		public Command CheckAllPositions
		{
			get
			{
				return _checkAllPositions ?? (_checkAllPositions = new Command(() =>
				{
					MessagingCenter.Send(this, wrapMessageForProcessType(Tools.Messages.CheckAllPositions));
				}));
			}
		}

		private Command _checkPosition;

		public Command CheckPosition
		{
			get
			{
				return _checkPosition ?? (_checkPosition = new Command(() =>
				{
					MessagingCenter.Send(this, wrapMessageForProcessType(Tools.Messages.CheckPosition));
				}));
			}
		}

		private Command _moreOptions;

		public Command MoreOptions
		{
			get
			{
				return _moreOptions ?? (_moreOptions = new Command(moreOptions =>
				{
					MessagingCenter.Send(this, wrapMessageForProcessType(Tools.Messages.MoreProcessOptions));
				}));
			}
		}

        /// <summary>
        /// Appends Type to the message name, so pages subscribe per process type. A null Type adds
        /// nothing, because string concatenation treats null as empty.
        /// </summary>
        private string wrapMessageForProcessType(string messagePart)
        {
	        return messagePart + this.Type;
        }

        public Process Process { get; set; }
        public Dictionary<string, object> ContentProcessHelp { get; set; }
        public string WebCalculationQuotaId { get; set; }

        /// <summary>
        /// Takes the column first and then the row. Returns an empty string when there is no grid
        /// or no match; several texts in one cell are joined with an HTML line break, so two
        /// matches give first, break, second.
        /// </summary>
        public string GetFieldByRowAndColumn(int columnIndex, int rowIndex)
        {
            if (DescriptionInGrid == null)
                return string.Empty;

            var texts = DescriptionInGrid
                .Where(desc => desc.ColumnIndex == columnIndex && desc.RowIndex == rowIndex)
                .Select(field => field.Text)
                .ToList();

            if (!texts.Any())
                return string.Empty;

            return string.Join("<br></br>", texts);
        }

        /// <summary>
        /// The single-argument constructor runs first, and this body then overrides values such as
        /// IsReadOnly with the property-based ones. Non-null properties must have non-null
        /// AccessParams, because several lines dereference them.
        /// </summary>
        public ProcessViewModel(Process process, ProcessProperties properties) : this(process)
        {
            if(properties != null)
            { 
                AccessParams = properties.AccessParams;
                // ToDictionary throws when two fields map to the same upper-cased key, for example
                // aliases "qty" and "QTY".
                if (properties.Fields != null)
                    ContentFields = properties.Fields.ToDictionary(f =>  string.IsNullOrEmpty(f.FieldsAlias) ? f.Code.ToUpper() : f.FieldsAlias.ToUpper(), f => f);

                // A null ProcessMethods becomes an empty list on the next Methods read.
                Methods = process.ProcessMethods;

                CanReserve = properties.CanReserve;
                CanScanQr = properties.CanScanQr;
                InputQr = properties.InputQr;
                ShowMultiChoiceButton = properties.AccessParams.DefaultMultiChoiceEnableState;
                WebCalculationQuotaId = properties.WebCalculationQuotaId;

                // The process is read-only when it is marked so, or when the user lacks edit
                // rights.
                IsReadOnly = process.IsReadOnly || !properties.AccessParams.CanEdit;
            }
            else
                IsReadOnly = process.IsReadOnly;

            IsSync = process.IsSync;
        }

        /// <summary>
        /// Copies the record's display and content fields; Process keeps the record itself for
        /// later use.
        /// </summary>
        public ProcessViewModel(Process process)
	    {
	        Id = process.Id;
	        Description = process.Description;
	        DescriptionInGrid = process.DescriptionInGrid;
	        Type = process.Type;
	        QrCode = process.QrCode;
	        // A missing strip color falls back to white.
	        StripHexColor = string.IsNullOrWhiteSpace(process.StripHexColor) ? "#FFFFFF" : process.StripHexColor;
	        Items = process.Items;
	        Content = process.Content ?? new ObservableDictionary<string, object>();
            AutoCompleteContent = process.AutoCompleteContent ?? new Dictionary<object, object>();
            IsReadOnly = process.IsReadOnly;
            IsSync = process.IsSync;
            Time = process.TimeStamp;
            Title = process.Title;
            KeyValue = process.KeyValue;
            Process = process;
            // A separate dictionary holding the Content entries, so adding or removing keys in
            // Content later does not change it; the values themselves are the same objects.
            ContentProcessHelp = process.Content?.ToDictionary(e => e.Key, e => e.Value) ?? new Dictionary<string, object>();
            AdditionalKeys = process.AdditionalKeys;
            NeedSaveConfirmation = process.NeedSaveConfirmation;
        }

        /// <summary>
        /// EditMode is set after the copy so its setter can fill EditButtonText and EditIconName.
        /// </summary>
        public ProcessViewModel(Process process, EditMode mode) : this(process)
		{
			EditMode = mode;
		}

	    /// <summary>
	    /// Leaves every field at its default, including a null Id, which hashes to 0.
	    /// </summary>
	    public ProcessViewModel()
	    {
	        
	    }

        /// <summary>
        /// Hashes only Id to stay consistent with Equals. A null or empty Id gives 0.
        /// </summary>
        public override int GetHashCode()
		{
            if (string.IsNullOrEmpty(Id))
                return 0;
            return Id.GetHashCode();
		}

		/// <summary>
		/// Two view models are equal when their Id strings match exactly, whatever their other
		/// contents; two with null Id are equal.
		/// </summary>
		public override bool Equals(object obj)
		{
			var process = obj as ProcessViewModel;
			if (process == null)
				return false;

			return process.Id == Id;
		}
	}
}
