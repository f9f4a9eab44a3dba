/*
 * Parameters for fetching process items: position and process type codes, document, item and
 * parent ids, a search text and date, a direction value, per-key filters expressed as
 * FilterParams, and additional keys.
 */
using System;
using System.Collections.Generic;

namespace WmsStandard.Model
{
    public class ProcessItemRetrieveParams
    {
        public string ProcessPositionTypeCode { get; set; }
        public string ProcessTypeCode { get; set; }
        public string DocumentId { get; set; }
        public string ItemId { get; set; }
        public string SearchQuery { get; set; }
        public DateTime SearchDateTime { get; set; }
        public int Direction { get; set; }
        public string ParentItemId { get; set; }
        public Dictionary<string, FilterParams> AdditionalFilter { get; set; }
        public Dictionary<string, object> AdditionalKeys { get; set; }
    }
}
