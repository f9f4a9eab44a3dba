/*
 * Describes a filterable field read from JSON: the filter, process and item ids, table name, field
 * code and alias, display name, type and date format, plus a default value left open as object.
 */
using Newtonsoft.Json;

namespace WmsStandard.Model
{
    public class FilterField
    {
        [JsonProperty("FILTERID")]
        public int FilterId { get; set; }
        [JsonProperty("PROCESSID")]
        public string ProcessId { get; set; }
        [JsonProperty("ITEMID")]
        public string ItemId { get; set; }
        [JsonProperty("TABLENAME")]
        public string TableName { get; set; }
        [JsonProperty("FIELDCODE")]
        public string FieldCode { get; set; }
        [JsonProperty("FIELDALIAS")]
        public string FieldAlias { get; set; }
        [JsonProperty("DISPLAYNAME")]
        public string DisplayName { get; set; }
        [JsonProperty("TYPE")]
        public string Type { get; set; }
        [JsonProperty("DATETIMEFORMAT")]
        public FieldDateFormat DateTimeFormat { get; set; }
        /// <summary>
        /// The JSON key here is DEFAULTVAL, whereas ContentField uses DEFAULTVALUE.
        /// </summary>
        [JsonProperty("DEFAULTVAL")]
        public object DefaultValue { get; set; }
    }
}
