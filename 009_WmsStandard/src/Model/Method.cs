/*
 * Describes one action that can be run on a process or item, with its confirmation, sorting and
 * multi-selection options.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace WmsStandard.Model
{
    public class Method
    {
        public  string Name { get; set; }
        public  bool NeedConfirmation { get; set; }
        public  string Code { get; set; }
        /// <summary>
        /// SortOrder is text here, so if it is sorted as a string, "10" comes before "9".
        /// </summary>
        public string SortOrder { get; set; }
        public bool AvailableInMultiChoice { get; set; }
        public bool AvailableInMultiEditing { get; set; }

        /// <summary>
        /// The JSON keys are given explicitly only for this member and the next; the others are
        /// matched by property name.
        /// </summary>
        [JsonProperty("FIELDSLISTFORMULTIEDITING")]
        public List<string> FieldsListForMultiEditing { get; set; }

        [JsonProperty("BLOCK")]
        public bool BlockScreen { get; set; }
    }
}
