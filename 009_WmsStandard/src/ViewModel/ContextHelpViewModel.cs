using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Common.CoreStandard.Controls;
using Common.CoreStandard.Tools;
using Common.CoreStandard.ViewModel;
using WmsStandard.Model;
using WmsStandard.Repository;

namespace WmsStandard.ViewModel
{
    public class ContextHelpViewModel : ContextHelpViewModelBase
    {
        /// <summary>
        /// Процесс для вызова контекстного метода
        /// </summary>
        public Process Process { get; set; }

        /// <summary>
        /// Объект для вызова контекстного метода
        /// </summary>
        public Item Item { get; set; }

        /// <summary>
        /// Вызываемая функция для получения объекта <see cref="Item" />, если следует определять объект для вызова при каждом вызове метода <see cref="GetSuggestionsInner" />
        /// </summary>
        public System.Func<Item> GetItem { get; set; }

        /// <summary>
        /// Вызываемая функция для получения объекта <see cref="Process" />, если следует определять процесс для вызова при каждом вызове метода <see cref="GetSuggestionsInner" />
        /// </summary>
        public System.Func<Process> GetProcess { get; set; }

        public bool IsFilterPage { get; set; }

        /// <summary>
        /// Контект вызываемого процесса
        /// </summary>
        public Dictionary<string, object> ContentProcess { get; set; }

        /// <summary>
        /// Контент вызываемого объекта
        /// </summary>
        public Dictionary<string, object> ContentItem { get; set; }

        /// <summary>
        /// Код получаемого поля
        /// </summary>
        public string FieldCode { get; set; }

        #region Overrides of ContextHelpViewModelBase

        public override string GetValue(object item)
        {
            // Anything other than an AutoCompleteValue yields an empty string, never null.
            return !(item is AutoCompleteValue i) ? string.Empty : i.Code;
        }
        public override bool SearchCondition(string messageText)
        {
            // Always true, so every text change, including empty text, triggers a server request.
            return true;
        }
        /// <summary>
        /// Получить контекстные списки значений.
        /// </summary>
        public override async Task<List<object>> GetSuggestionsInner(string messageText)
        {
            using (new Busy(this))
            {
                // Null text is sent to the server as an empty string.
                messageText = messageText ?? string.Empty;

                // With neither a process nor an item there is nothing to query, so no suggestions
                // are returned.
                if (Process == null && Item == null) return new List<object>();

                AutoCompleteRequestResult result = null;

                // Item takes precedence: when both are set, the process is ignored.
                if (Item != null)
                {
                    // The current field values are copied before the item may be replaced, so
                    // later edits to ContentItem do not change this snapshot.
                    Item.Content = new ObservableDictionary<string, object>(ContentItem);

                    if (!IsFilterPage)
                    {
                        // Outside the filter page GetItem must be set, or this throws; it may
                        // return null, which is handled below.
                        Item = GetItem.Invoke();
                    }

                    if (Item == null) return new List<object>();

                    // The filter page queries by process type and item type only; otherwise the
                    // whole item with its content is sent.
                    result = IsFilterPage ? await ContextHelpRepository.CallFilterMethod(FieldCode, messageText, Item.ProcessType, Item.Type) : await ContextHelpRepository.CallItemMethod(Item, FieldCode, messageText);
                }
                else if (Process != null)
                {
                    Process.Content = new ObservableDictionary<string, object>(ContentProcess);

                    if (!IsFilterPage)
                    {
                        // Outside the filter page GetProcess must be set, or this throws.
                        Process = GetProcess.Invoke();
                    }

                    if (Process == null) return new List<object>();

                    // For a process on the filter page no item type is passed.
                    result = IsFilterPage ? await ContextHelpRepository.CallFilterMethod(FieldCode, messageText, Process.Type, null) : await ContextHelpRepository.CallProcessMethod(Process, FieldCode, messageText);
                }

                // A missing result or value list gives an empty list rather than null.
                return result?.Values == null ? new List<object>() : result.Values.Cast<object>().ToList();
            }
        }

        #endregion
    }
}
