/*
 * Carries an autocomplete reply on top of the shared request result: candidate values, a single
 * preferred value, and field contents to change.
 */
using Common.CoreStandard.Model;
using System.Collections.Generic;

namespace WmsStandard.Model
{
    public class AutoCompleteRequestResult : RequestResult
    {
        public List<AutoCompleteValue> Values { get; set; }
        public AutoCompleteValue MostSuitableValue { get; set; }
        public Dictionary<string, object> ContentToChange { get; set; }
        public Dictionary<object, object> AutoCompleteContentToChange { get; set; }
    }
}
