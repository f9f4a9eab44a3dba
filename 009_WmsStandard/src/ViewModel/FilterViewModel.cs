/*
 * Holds filter state for a process or an item: filter fields keyed by alias or code, and
 * additional parameters. Both dictionaries are replaced through the base view model's
 * SetPropertyChanged helper.
 */
using System.Collections.Generic;
using System.Linq;
using Common.CoreStandard.ViewModel;
using WmsStandard.Model;

namespace WmsStandard.ViewModel
{
    public class FilterViewModel : BaseViewModel
    {
        /// <summary>
        /// Процесс получения значений
        /// </summary>
        public Process Process { get; set; }

        /// <summary>
        /// Объект получения значений
        /// </summary>
        public Item Item { get; set; }

        /// <summary>
        /// Поля результирующего документа
        /// </summary>
        public Dictionary<string, FilterField> FilterFields
        {
            get { return _filterFields; }
            set { SetPropertyChanged(ref _filterFields, value); }
        }

        /// <summary>
        /// Дополнительные параметры.
        /// </summary>
        public Dictionary<string, FilterParams> AdditionalFilter
        {
            get { return _additionalFilter; }
            set { SetPropertyChanged(ref _additionalFilter, value); }
        }

        /// <summary>
        /// Поля результирующего документа.
        /// </summary>
        private Dictionary<string, FilterField> _filterFields = new Dictionary<string, FilterField>();

        /// <summary>
        /// Дополнительные параметры.
        /// </summary>
        private Dictionary<string, FilterParams> _additionalFilter = new Dictionary<string, FilterParams>();


        public FilterViewModel(IEnumerable<FilterField> filterFields, Dictionary<string, FilterParams> additionalFilter, Process process, Item item = null)
        {
            if (filterFields != null)
                FilterFields = filterFields.ToDictionary(f => string.IsNullOrEmpty(f.FieldAlias) ? f.FieldCode : f.FieldAlias, f => f);

            // Assigned as given, so a null argument replaces the empty initial dictionary with
            // null.
            AdditionalFilter = additionalFilter;
            Process = process;
            Item = item;
        }

        /// <summary>
        /// Leaves both dictionaries empty and Process and Item null.
        /// </summary>
        public FilterViewModel()
        {

        }
    }
}
