/*
 * Sends autocomplete requests for one field to the web service: one method for a process, one for
 * an item, and one for a filter that builds its process and item from type strings. Each method
 * skips the call and returns an empty result when the field code is blank or the value is null.
 */
using System.Threading.Tasks;
using Common.CoreStandard;
using WmsStandard.Model;

namespace WmsStandard.Repository
{
    public static class ContextHelpRepository
    {
        public static Task<AutoCompleteRequestResult> CallProcessMethod(Process process, string fieldCode,
            string value)
        {
            // An empty string value still reaches the service; only a null value is refused.
            if (string.IsNullOrWhiteSpace(fieldCode) || value == null)
            {
                return Task.FromResult(new AutoCompleteRequestResult());
            }
            return WebServiceHelper.Execute<AutoCompleteRequestResult>("WMS.CALLPROCESSAUTOCOMPLETE",
                new {Process = process, FieldCode = fieldCode, Value = value});
        }

        public static Task<AutoCompleteRequestResult> CallItemMethod(Item item,
            string fieldCode, string value)
        {            
            if (string.IsNullOrWhiteSpace(fieldCode) || value == null)
            {
                return Task.FromResult(new AutoCompleteRequestResult());
            }
            return WebServiceHelper.Execute<AutoCompleteRequestResult>("WMS.CALLITEMAUTOCOMPLETE",
                new {Item = item, FieldCode = fieldCode, Value = value});
        }

        public static Task<AutoCompleteRequestResult> CallFilterMethod(string fieldCode, string value, string processType, string itemType)
        {
            if (string.IsNullOrWhiteSpace(fieldCode) || value == null)
            {
                return Task.FromResult(new AutoCompleteRequestResult());
            }
            return WebServiceHelper.Execute<AutoCompleteRequestResult>("WMS.CALLFILTERAUTOCOMPLETE",
                new { Process = new Process { Type = processType }, Item = itemType == null ? null : new Item { Type = itemType, ProcessType = processType }, FieldCode = fieldCode, Value = value });
        }
    }
}
