/*
 * Holds the state of an autocomplete selection page: the entries to choose from, title and search
 * text, and flags for scan, yes/no question and new-element modes. Most properties store their
 * value through the base class's SetPropertyChanged. Item, Process, FieldName and FieldValue are
 * plain auto-properties, and MainAppColor reads the application's current color on every get. The
 * callback properties only hold delegates supplied by the caller; nothing in this class invokes
 * them.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Common.CoreStandard;
using Common.CoreStandard.ViewModel;
using Xamarin.Forms;
using WmsStandard.Model;

namespace Wms.ViewModel
{
    public class NewAutoCompleteViewModel : BaseViewModel
    {
        /// <summary>
        /// Starts as an empty list, so a new instance made by either constructor never begins with
        /// a null list.
        /// </summary>
        private IList<NewAutoCompletePageParams> _autoCompleteValue = new List<NewAutoCompletePageParams>();

        private string _pageTitle = string.Empty;

        private string _searchPlaceholder = "Поиск";

        private string _searchText = string.Empty;

        /// <summary>
        /// Takes and returns object, so the caller's delegate decides what is passed and what the
        /// result means.
        /// </summary>
        private Func<object, object> _afterTapped;

        /// <summary>
        /// Takes a candidate value and answers asynchronously with a bool; it is only stored here.
        /// </summary>
        private Func<object, Task<bool>> _checkValid;

        private bool _isScanCode;

        /// <summary>
        /// Receives a string and returns object.
        /// </summary>
        private Func<string, object> _scanCodeClicked;

        private string _questionYesNo = string.Empty;

        private bool _isQuestionYesNo;

        private bool _isNewElement;

        /// <summary>
        /// Receives a string and returns object, with the same shape as ScanCodeClicked.
        /// </summary>
        private Func<string, object> _afterAddNewElement;

        private string _newElementTextPlaceholder = string.Empty;

        /// <summary>
        /// Unlike the properties below, these four are plain auto-properties and do not go through
        /// SetPropertyChanged.
        /// </summary>
        public Item Item { get; set; }
        public Process Process { get; set; }
        public string FieldName { get; set; }
        public string FieldValue { get; set; }

        public IList<NewAutoCompletePageParams> AutoCompleteValue
        {
            get => _autoCompleteValue;
            set => SetPropertyChanged(ref _autoCompleteValue, value);
        }

        public string PageTitle
        {
            get => _pageTitle;
            set => SetPropertyChanged(ref _pageTitle, value);
        }

        public string SearchPlaceholder
        {
            get => _searchPlaceholder;
            set => SetPropertyChanged(ref _searchPlaceholder, value);
        }

        public string SearchText
        {
            get => _searchText;
            set => SetPropertyChanged(ref _searchText, value);
        }

        public Func<object, object> AfterTapped
        {
            get => _afterTapped;
            set => SetPropertyChanged(ref _afterTapped, value);
        }

        public Func<object, Task<bool>> CheckValid
        {
            get => _checkValid;
            set => SetPropertyChanged(ref _checkValid, value);
        }

        public bool IsScanCode
        {
            get => _isScanCode;
            set => SetPropertyChanged(ref _isScanCode, value);
        }

        public Func<string, object> ScanCodeClicked
        {
            get => _scanCodeClicked;
            set => SetPropertyChanged(ref _scanCodeClicked, value);
        }

        public string QuestionYesNo
        {
            get => _questionYesNo;
            set => SetPropertyChanged(ref _questionYesNo, value);
        }

        public bool IsQuestionYesNo
        {
            get => _isQuestionYesNo;
            set => SetPropertyChanged(ref _isQuestionYesNo, value);
        }

        public bool IsNewElement
        {
            get => _isNewElement;
            set => SetPropertyChanged(ref _isNewElement, value);
        }

        public Func<string, object> AfterAddNewElement
        {
            get => _afterAddNewElement;
            set => SetPropertyChanged(ref _afterAddNewElement, value);
        }
        public string NewElementTextPlaceholder
        {
            get => _newElementTextPlaceholder;
            set => SetPropertyChanged(ref _newElementTextPlaceholder, value);
        }

        /// <summary>
        /// Computed on each read, with no setter and no backing field, so it always reflects
        /// ApplicationBase.Current.
        /// </summary>
        public Color MainAppColor => ApplicationBase.Current.MainAppColor;

        public NewAutoCompleteViewModel()
        {
        }

        public NewAutoCompleteViewModel(List<NewAutoCompletePageParams> paramsAutoComp)
        {
            // Copies the caller's entries into a new list, so later adds or removes on the
            // argument do not change AutoCompleteValue, though the entry objects are shared. A
            // null argument throws ArgumentNullException from the List constructor.
            AutoCompleteValue = new List<NewAutoCompletePageParams>(paramsAutoComp);
        }
    }

    /// <summary>
    /// Plain data for one entry: an object value plus Description and Barcode strings, with no
    /// behavior of its own.
    /// </summary>
    public class NewAutoCompletePageParams
    {
        public object AssignedValue { get; set; }
        public string Description { get; set; }
        public string Barcode { get; set; }
    }
}
