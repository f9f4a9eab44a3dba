/*
 * Wraps an Item as a bindable view model for list rows and edit pages, copying the item's fields
 * into change-notifying properties. The basic constructor copies the item's data. The
 * ProcessItemProperties constructor adds access rules, field definitions and methods, and the
 * EditMode constructor sets the edit button text and icon. User actions do not act directly: each
 * command sends a MessagingCenter message whose name ends with the item's Type, so a page
 * subscribed for that position type handles it. The context menu is built from AccessParams and
 * Methods on first read and then cached, and equality rests on Id and DocumentId.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.CoreStandard;
using Common.CoreStandard.Tools;
using Common.CoreStandard.ViewModel;
using static WmsStandard.Helpers.Settings;
using WmsStandard.Model;
using WmsStandard.Tools;
using Xamarin.Essentials;
using Xamarin.Forms;
using Messages = WmsStandard.Tools.Messages;

namespace WmsStandard.ViewModel
{
    public class ItemViewModel : BaseViewModel, ITimeEntity, IItem, IProcess, ICellarItem
    {
        
        public int Level
        {
            get => _level;
            set => SetPropertyChanged(ref _level, value);
        }

        public Color BackgroundColor
        {
            get => _backgroundColor;
            set => SetPropertyChanged(ref _backgroundColor, value);
        }
        
        /// <summary>
        /// Row spacing doubles on tablets: 14 instead of 7.
        /// </summary>
        public int CustomRowSpacing => ApplicationBase.Current.IsTablet ? 14 : 7;

        public bool IsSync
        {
            get => _isSync;
            set => SetPropertyChanged(ref _isSync, value);
        }

        public string QrCode
        {
            get => _qrCode;
            set => SetPropertyChanged(ref _qrCode, value);
        }

        /// <summary>
        /// The setter raises no change notification for IsSelected itself; the visible effect comes
        /// through BackgroundColor, whose setter does notify.
        /// </summary>
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                _isSelected = value;
                BackgroundColor = value ? _selectedColor : _unselectedColor;
            }
        }
        private bool _isSelected;

        public string Id
        {
            get => _id;
            set => SetPropertyChanged(ref _id, value);
        }
        private string _id;

        public string DocumentId
        {
            get => _documentId;
            set => SetPropertyChanged(ref _documentId, value);
        }
        private string _documentId;
        public Dictionary<string, object> AdditionalKeys
        {
            get => _additionalKeys;
            set => SetPropertyChanged(ref _additionalKeys, value);
        }
        private Dictionary<string, object> _additionalKeys;

        public string Description
        {
            get => _description;
            set => SetPropertyChanged(ref _description, value);
        }

        private string _description;

        public List<FieldDescriptionInGrid> DescriptionInGrid
        {
            get => _descriptionInGrid;
            set => SetPropertyChanged(ref _descriptionInGrid, value);
        }

        public string Type
        {
            get => _type;
            set => SetPropertyChanged(ref _type, value);
        }

        public string ProcessType
        {
            get => _processType;
            set => SetPropertyChanged(ref _processType, value);
        }
        
        public string KeyValue { get; }
        public string ChildrenOpeningType { get; }
        public bool NeedSaveConfirmation { get; set; }
        public bool HasChildren { get; }
        public Item Item { get; set; }
        public Dictionary<string, object> ContentItemHelp { get; set; }

        public string ParentItemId
        {
            get => _parentItemId;
            set => SetPropertyChanged(ref _parentItemId, value);
        }

        public Dictionary<string, ContentField> ContentFields
        {
            get => _contentFields;
            set => SetPropertyChanged(ref _contentFields, value);
        }

        public ObservableDictionary<string, object> Content
        {
            get => _content;
            set => SetPropertyChanged(ref _content, value);
        }

        public Dictionary<object, object> AutoCompleteContent
        {
            get => _autoCompleteContent;
            set => SetPropertyChanged(ref _autoCompleteContent, value);
        }

        public Dictionary<string, Dictionary<string, object>> Cellar
        {
            get => _cellar;
            set => SetPropertyChanged(ref _cellar, value);
        }
        
        public AccessParams AccessParams
        {
            get => _accessParams;
            set => SetPropertyChanged(ref _accessParams, value);
        }

        public DateTime Time
        {
            get => _time;
            set => SetPropertyChanged(ref _time, value);
        }
        
        /// <summary>
        /// Формирует список действий с учетом прав доступа.
        /// </summary>
        public Dictionary<string, string> MenuActions
        {
            get
            {
                // The dictionary is filled once and reused: once any entry exists, later reads
                // return it unchanged, so changing AccessParams, IsReadOnly or Methods afterwards
                // does not alter the menu. If AccessParams is null, or nothing was added, the next
                // read tries again. Keys are localized display texts and values are the action
                // codes handlers receive.
                if (_menuActions.Any() || AccessParams == null) return _menuActions;
                //Значок раскрытия позиции
                if (HasChildren && string.IsNullOrWhiteSpace(ChildrenOpeningType))
                    _menuActions.Add(Resources.WmsResources.OpenChildren, "OpenChildren");
                //Доступные действия с позицией
                if (!IsReadOnly)
                {
                    // Edit, delete and attachment actions appear only for items that are not
                    // read-only. The open-children entry above is offered only when
                    // ChildrenOpeningType is blank, because a non-blank type is handled by
                    // OpenItem instead.
                    if (AccessParams.CanEdit) _menuActions.Add(Resources.WmsResources.Edit, "Edit");
                    if (AccessParams.CanDelete) _menuActions.Add(Resources.WmsResources.Delete, "Delete");
                    
                    if (AccessParams.CanAddAttachment)
                    {
                        _menuActions.Add(Resources.WmsResources.AddPhoto, "AddPhoto");
                        _menuActions.Add(Resources.WmsResources.AttachAttachment, "ChooseFile");

                        if (AccessParams.OpticalCharacterRecognition)
                            _menuActions.Add(Resources.WmsResources.RecognizeImage, "RecognizePhoto");
                    }
                }
                // Viewing attachments is allowed even for read-only items.
                if (AccessParams.CanViewAttachment)
                    _menuActions.Add(Resources.WmsResources.ViewAttachments, "ViewAttachment");
                //Остальные методы
                if (Methods == null) return _menuActions;
                // Methods flagged for multi-choice are left out of the single-item menu, and the
                // rest appear in SortOrder order.
                foreach (var method in Methods.Where(m => !m.AvailableInMultiChoice).OrderBy(m => m.SortOrder))
                {
                    // Dictionary.Add throws on a duplicate key, so a method whose name matches an
                    // existing entry is skipped. For example, two methods named "Print" add only
                    // the one with the lower SortOrder.
                    if(!_menuActions.ContainsKey(method.Name)) _menuActions.Add(method.Name, method.Code);
                }
                return _menuActions;
            }
        }

        public List<Method> Methods
        {
            get => _method;
            set => SetPropertyChanged(ref _method, value);
        }

        public bool MoreButtonVisible
        {
            get
            {
                // The getter recomputes the value from MenuActions on every read and stores it
                // without raising a notification; only the setter notifies.
                _moreButtonVisible = MenuActions.Any();
                return _moreButtonVisible;
            }
            set => SetPropertyChanged(ref _moreButtonVisible, value);
        }

        public bool SyncButtonVisible
        {
            get
            {
                // The button shows whenever the constrained-network flag is false, and otherwise
                // only for items not yet synced.
                _syncButtonVisible = !ApplicationBase.IsConstrainedNetworkReachable || !IsSync;
                return _syncButtonVisible;
            }
            set => SetPropertyChanged(ref _syncButtonVisible, value);
        }
       
        public ImageSource SyncImageChoice
        {
            get
            {
                // With the flag false, the image is green for synced items and grey otherwise.
                // With the flag true, an unsynced item gets grey, and a synced item keeps whatever
                // image was last stored.
                if (!ApplicationBase.IsConstrainedNetworkReachable)
                {
                    _syncImageChoice = IsSync ? (ImageSource)"sync_green.png" : (ImageSource)"sync_grey.png";
                }
                else if (!IsSync)
                {
                   _syncImageChoice = (ImageSource)"sync_grey.png";
                }

                return _syncImageChoice;
            }
            set => SetPropertyChanged(ref _syncImageChoice, value);
        }
        public bool ShowMoreButton { get { return AccessParams.CanDelete || AccessParams.CanEdit; } }

        public string StripHexColor
        {
            get => _stripHexColor;
            set => SetPropertyChanged(ref _stripHexColor, value);
        }

        public bool IsReadOnly
        {
            get => _isReadOnly;
            set => SetPropertyChanged(ref _isReadOnly, value);
        }

        public bool CanScanQr
        {
            get => _canScanQr;
            set => SetPropertyChanged(ref _canScanQr, value);
        }

        public bool InputQr
        {
            get => _inputQr;
            set => SetPropertyChanged(ref _inputQr, value);
        }

        public EditMode EditMode
        {
            get => _editMode;
            set
            {
                SetPropertyChanged(ref _editMode, value);
                // Add, Edit and MultiEdit share the accept icon, which is replaced by a save icon
                // on UWP. Delete uses a cancel icon. Any other mode leaves the text and icon as
                // they were.
                switch (EditMode)
                {
                    case EditMode.Add:
                        EditButtonText = Resources.WmsResources.AddPosition;
                        EditIconName = Device.RuntimePlatform == "UWP" ? "ic_save_white.png" : "accept_white.png";
                        break;
                    case EditMode.Edit:
                        EditButtonText = Resources.WmsResources.EditPosition;
                        EditIconName = Device.RuntimePlatform == "UWP" ? "ic_save_white.png" : "accept_white.png";
                        break;
                    case EditMode.MultiEdit:
                        EditButtonText = Resources.WmsResources.EditPosition;
                        EditIconName = Device.RuntimePlatform == "UWP" ? "ic_save_white.png" : "accept_white.png";
                        break;
                    case EditMode.Delete:
                        EditButtonText = Resources.WmsResources.DeletePosition;
                        EditIconName = "cancel.png";
                        break;
                }
            }
        }

        public string EditButtonText
        {
            get => _editButtonText;
            set => SetPropertyChanged(ref _editButtonText, value);
        }

        public string EditIconName
        {
            get => _editIconName;
            set => SetPropertyChanged(ref _editIconName, value);
        }

        public bool ShowMultiChoiceButton
        {
            get => _showMultiChoiceButton;
            set
            {
                // Switching the multi-choice button on or off also clears the check, which resets
                // CheckImage to the empty circle through the IsChecked setter.
                SetPropertyChanged(ref _showMultiChoiceButton, value);
                IsChecked = false;
            }
        }

        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                SetPropertyChanged(ref _isChecked, value);
                // Keeps the check icon in step with the state: "ok_green.png" when checked,
                // "empty_circle.png" when not.
                CheckImage = IsChecked ? "ok_green.png" : "empty_circle.png";
            }
        }

        public string CheckImage
        {
            // Before anything is checked the backing field is null, so the empty circle is
            // returned as the default.
            get =>
                string.IsNullOrWhiteSpace(_checkImage) ? "empty_circle.png" : _checkImage;
            set => SetPropertyChanged(ref _checkImage, value);
        }
        
        /// <summary>
        /// The command is created on first access and cached, so bindings always receive the same
        /// instance. The other commands below follow the same pattern.
        /// </summary>
        public  Command OpenItem => _openItem ?? (_openItem = new Command(openItem =>
        {
            // A child-opening type of "C" opens the children through a depth-specific message,
            // while all other cases send the generic open message for the position type.
            if (HasChildren && ChildrenOpeningType.CompareEx("C"))
            {
                // The message name carries the child depth, so only the subscriber for that level
                // reacts. For example, an item at Level 0 sends "OpenChildItems1".
                var message = $"OpenChildItems{Level + 1}";
                MessagingCenter.Send(this, message);
            }
            else
            {
                MessagingCenter.Send(this, WrapMessageForPositionType(Messages.OpenItem));
            }
        }));
      
        public Command MoreOptions => _moreOptions ?? (_moreOptions = new Command(moreOptions =>
        {
  
            MessagingCenter.Send(this, WrapMessageForPositionType(Messages.MoreItemOptions));
        }));
       
        public Command CheckPosition => _checkPosition ?? (_checkPosition = new Command(checkPosition =>
        {
            // Without CheckValid the item toggles its own check box. With it, the decision is left
            // to the subscriber of the CheckPosition message.
            if (!AccessParams.CheckValid) IsChecked = !IsChecked;
            else MessagingCenter.Send(this, WrapMessageForPositionType(Messages.CheckPosition));
        }));

        public Command LongPressedCommand => _longPressedCommand ?? (_longPressedCommand = new Command(longPressedCommand =>
        {
            MessagingCenter.Send(this, WrapMessageForPositionType(Messages.MultiSelectionModeState));
        }));

        public Command CheckAllPositions => _checkAllPositions ?? (_checkAllPositions = new Command(()=>
        {
            MessagingCenter.Send(this, WrapMessageForPositionType(Messages.CheckAllPositions));
        }));

        /// <summary>
        /// Ид ссылочного котировочного запроса 
        /// (используется при получении запроса через Web-сервер смены состояний)
        /// </summary>
        public string WebCalculationQuotaId { get; set; }

        public string GetFieldByRowAndColumn(int columnIndex, int rowIndex)
        {
            // Note the argument order: column comes first, then row. Returns an empty string when
            // there is no grid description or no field at that cell.
            if(DescriptionInGrid==null) return string.Empty;

            var collection = DescriptionInGrid.Where(desc => desc.ColumnIndex == columnIndex && desc.RowIndex == rowIndex);
            var texts = collection.Select(field => field.Text).ToList();
            if (!texts.Any()) return string.Empty;

            // Several fields in one cell are joined with an HTML line break. For example, texts
            // "A" and "B" at the same cell give "A<br></br>B".
            var result = string.Join("<br></br>", texts);
            return result;
        }
        
        /// <summary>
        /// Преобразует тип позиции в сообщение для Messaging Center.
        /// </summary>
        /// <param name="messagePart">Часть сообщения</param>
        /// <returns>Сообщение</returns>
        private string WrapMessageForPositionType(string messagePart)
        {
            // Appending Type lets pages subscribe per position type. For example, with Type
            // "Order" the name is the message part followed by "Order". If Type is null, C#
            // concatenation yields the message part alone.
            return messagePart + Type;
        }
        private static readonly Color _selectedColor = Color.MediumAquamarine;
        private static readonly Color _unselectedColor = Color.Transparent;
        private int _level;


        public enum Direction
        {
            Forward,
            BackWard
        }

        /// <summary>
        /// Starts transparent, matching the unselected state of IsSelected.
        /// </summary>
        private Color _backgroundColor = _unselectedColor;
        private bool _isSync;
        private string _qrCode;
        private List<FieldDescriptionInGrid> _descriptionInGrid = new List<FieldDescriptionInGrid>();
        private string _type;
        private string _processType;
        private string _parentItemId = string.Empty;
        private Dictionary<string, ContentField> _contentFields;
        private ObservableDictionary<string, object> _content = new ObservableDictionary<string, object>();
        private Dictionary<object, object> _autoCompleteContent = new Dictionary<object, object>();
        private Dictionary<string, Dictionary<string, object>> _cellar = new Dictionary<string, Dictionary<string, object>>();
        private AccessParams _accessParams;
        private DateTime _time;
        /// <summary>
        /// Readonly and never replaced: MenuActions fills this same instance in place.
        /// </summary>
        private readonly Dictionary<string, string> _menuActions = new Dictionary<string, string>();
        private List<Method> _method;
        private bool _moreButtonVisible;
        private bool _syncButtonVisible;
        private ImageSource _syncImageChoice;
        private string _stripHexColor;
        private bool _isReadOnly;
        private bool _canScanQr;
        private bool _inputQr;
        private EditMode _editMode;
        private string _editButtonText;
        private string _editIconName;
        private bool _showMultiChoiceButton;
        private bool _isChecked;
        private string _checkImage;
        private Command _openItem;
        private Command _moreOptions;
        private Command _checkPosition;
        private Command _longPressedCommand;
        private Command _checkAllPositions;

        /// <summary>
        /// The chained constructor copies the item first, so the EditMode setter can then set the
        /// button text and icon.
        /// </summary>
        public ItemViewModel(Item item, EditMode mode) : this(item)
        {
            EditMode = mode;
        }

        public ItemViewModel(Item item)
        {
            Id = item.Id;
            ParentItemId = item.ParentItemId;
            DocumentId = item.DocumentId;
            AdditionalKeys = item.AdditionalKeys;
            Title = item.Title;
            QrCode = item.QrCode;
            Description = item.Description;
            DescriptionInGrid = item.DescriptionInGrid;
            Type = item.Type;
            Content = item.Content;// инициализация свойств
            // A missing auto-complete map becomes an empty dictionary, so bindings never receive
            // null. A blank strip color likewise falls back to "#FFFFFF".
            AutoCompleteContent = item.AutoCompleteContent ?? new Dictionary<object, object>();
            StripHexColor = string.IsNullOrWhiteSpace(item.StripHexColor) ? "#FFFFFF" : item.StripHexColor;
            KeyValue = item.KeyValue;
            ProcessType = item.ProcessType;
            Item = item;
            
            // Content is shared with the item by reference. ContentItemHelp, in contrast, is a new
            // dictionary holding the entries as they are at construction, so later changes to
            // Content do not appear in it. A null Content gives an empty dictionary.
            ContentItemHelp = item.Content?.ToDictionary(e=>e.Key, e=>e.Value) ?? new Dictionary<string, object>();

            HasChildren = item.HasChildren;
            ChildrenOpeningType = item.ChildrenOpeningType;
            Time = item.TimeStamp;
            IsSync = item.IsSync;
            NeedSaveConfirmation = item.NeedSaveConfirmation;
        }

        public ItemViewModel(Item item, ProcessItemProperties properties) : this(item)
        {
            var accessParams = properties.AccessParams;
            // Fields are keyed by upper-cased alias, or by upper-cased code when the alias is
            // empty. For example, a field with code "qty" and no alias gets the key "QTY".
            // ToDictionary throws if two fields produce the same key.
            ContentFields = properties.Fields.ToDictionary(f => string.IsNullOrEmpty(f.FieldsAlias) ? f.Code.ToUpper() : f.FieldsAlias.ToUpper(), f => f);
            AccessParams = properties.AccessParams;
            CanScanQr = properties.CanScanQr;
            InputQr = properties.InputQr;
            Methods = item.ItemMethods;
            ShowMultiChoiceButton = properties.AccessParams.DefaultMultiChoiceEnableState;
            // Because && binds tighter than ||, the item becomes read-only if the item says so, or
            // if the user can neither edit, delete nor add attachments. IsReadOnly is still false
            // at this point, so that middle term adds nothing here.
            IsReadOnly = item.IsReadOnly || IsReadOnly || !accessParams.CanEdit && !accessParams.CanDelete && !accessParams.CanAddAttachment;
            Title = Title;
        }

        public ItemViewModel()
        {
        }

        public override int GetHashCode()
        {
            // The hash comes from DocumentId followed by Id, the same two values Equals compares.
            var hash = $"{DocumentId}{Id}";
            return hash.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            var otherItem = obj as ItemViewModel;
            if(otherItem == null) return false;
            // Null and whitespace-only ids are treated as empty, so two items with a null and a
            // blank Id compare equal if their DocumentIds also match.
            var tmpId = string.IsNullOrWhiteSpace(Id) ? string.Empty : Id;
            var tmpId2 = string.IsNullOrWhiteSpace(otherItem.Id) ? string.Empty : otherItem.Id;
            var tmpDocumentId = string.IsNullOrWhiteSpace(DocumentId) ? string.Empty : DocumentId;
            var tmpDocumentId2 = string.IsNullOrWhiteSpace(otherItem.DocumentId) ? string.Empty : otherItem.DocumentId;
            return tmpId2 == tmpId && tmpDocumentId2 == tmpDocumentId;
        }
    }
}
