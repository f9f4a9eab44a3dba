/*
 * Gathers the settings for one process item type: content and filter fields, access rights,
 * methods, scan flags, source code, attachment alias, parent type, sort order, cellar rules, grid
 * extents and description format. Only CellarRuleList has an explicit JSON key; the other
 * properties map by name.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using WmsStandard.Helpers;

namespace WmsStandard.Model
{
    public class ProcessItemProperties
    {
        public string Name { get; set; }
        public List<ContentField> Fields { get; set; }
        public List<FilterField> FilterFields { get; set; }
        public AccessParams AccessParams { get; set; }
        public List<Method> Methods { get; set; }
        public bool CanScanQr { get; set; }
        public bool NeedScanConfirmation { get; set; }
        public bool InputQr { get; set; }
        public string SourceCode { get; set; }
        public string AttachmentsAlias { get; set; }
        public string ParentItemType { get; set; }
        public int SortOrder { get; set; }
        [JsonProperty("CELLARRULELIST")]
        public List<CellarRule> CellarRuleList { get; set; }
        public int MaxColumnIndex { get; set; }
        public int MaxRowIndex { get; set; }
        public int DescriptionFormat { get; set; }
        /// <summary>
        /// Casts the stored integer directly to the DescriptionFormat enum. A number with no
        /// matching member gives an unnamed enum value rather than an error.
        /// </summary>
        public DescriptionFormat DescriptionFormatType => (DescriptionFormat)DescriptionFormat;

    }
}
