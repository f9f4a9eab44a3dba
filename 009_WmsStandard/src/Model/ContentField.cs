/*
 * Describes one field of a content form as read from JSON: its code and optional alias, display
 * name, type, size, layout position, default value, and flags for validation, scanning, visibility
 * and editing. ContentFieldComparer treats two fields as the same when their upper-cased alias, or
 * their upper-cased code when the alias is empty, compares equal.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace WmsStandard.Model
{
    public class ContentField
    {
        [JsonProperty("CODE")]
        public string Code { get; set; }
        /// <summary>
        /// When not null or empty, this replaces Code as the field's identity in
        /// ContentFieldComparer.
        /// </summary>
        [JsonProperty("FIELDALIAS")]
        public string FieldsAlias { get; set; }
        [JsonProperty("DISPLAYNAME")]
        public string DisplayName { get; set; }
        [JsonProperty("TYPE")]
        public string Type { get; set; }
        [JsonProperty("REQUIRED")]
        public bool Required { get; set; }
        [JsonProperty("REMEMBER")]
        public bool Remember { get; set; }
        [JsonProperty("CANSCANQR")]
        public bool CanScanQr { get; set; }
        [JsonProperty("CANSEARCH")]
        public bool CanSearch { get; set; }
        [JsonProperty("NEEDCHECKVALUE")]
        public bool NeedCheckValue { get; set; }
        [JsonProperty("SETSINGLEVALUE")]
        public bool SetSingleValue { get; set; }
        /// <summary>
        /// The horizontal and vertical order are separate values from ColumnIndex and RowIndex
        /// further down.
        /// </summary>
        [JsonProperty("HORIZONTALORDER")]
        public int HorizontalOrder { get; set; }
        [JsonProperty("VERTICALORDER")]
        public int VerticalOrder { get; set; }
        /// <summary>
        /// CustomEntry and CustomEditor have Length and Precision properties of the same int type.
        /// </summary>
        [JsonProperty("LENGTH")]
        public int Length { get; set; }
        [JsonProperty("PRECISION")]
        public int Precision { get; set; }
        [JsonProperty("VISIBLE")]
        public bool Visible { get; set; }
        [JsonProperty("VISIBLEINDESCRIPTION")]
        public bool VisibleInDescription { get; set; }
        [JsonProperty("VISIBLEONEDIT")]
        public bool VisibleOnEdit { get; set; }
        [JsonProperty("ENABLED")]
        public bool Enabled { get; set; }
        /// <summary>
        /// Typed as object, so JSON may supply a string, number, bool or other value here. The
        /// custom controls also hold a DefaultValue typed as object.
        /// </summary>
        [JsonProperty("DEFAULTVALUE")]
        public object DefaultValue { get; set; }
        [JsonProperty("DATETIMEFORMAT")]
        public FieldDateFormat DateTimeFormat { get; set; }
        [JsonProperty("COLINDEX")]
        public int ColumnIndex { get; set; }
        [JsonProperty("ROWINDEX")]
        public int RowIndex { get; set; }
        /// <summary>
        /// Maps string keys to string values for multi-selection.
        /// </summary>
        [JsonProperty("MULTISELECTIONCONTENT")]
        public Dictionary<string, string> MultiSelectionContent { get; set; }
        [JsonProperty("ALLOWSCANWITHOUTENTRY")]
        public bool AllowScanWithoutEntry { get; set; }
        /// <summary>
        /// This is a plain string and is unrelated to the BarcodePrefix class, which also has an
        /// INCLPREF flag.
        /// </summary>
        [JsonProperty("BARCODEPREFIX")]
        public string BarcodePrefix { get; set; }
    }
}
