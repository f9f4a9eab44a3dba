/*
 * One process item or position as exchanged in JSON. It holds ids, a document id, extra keys, QR
 * code, key value and types, display title and description, strip colour, parent links, field
 * content, a timestamp, flags, grid description parts and per-item methods.
 */
using System;
using System.Collections.Generic;
using Common.CoreStandard.Model;
using Common.CoreStandard.Tools;
using Newtonsoft.Json;

namespace WmsStandard.Model
{
    public class Item
    {
        [JsonProperty("ID")]
        public string Id { get; set; }
        [JsonProperty("DOCUMENTID")]
        public string DocumentId { get; set; }
        [JsonProperty("ADDITIONALKEYS")]
        public Dictionary<string, object> AdditionalKeys { get; set; }
        [JsonProperty("QRCODE")]
        public string QrCode { get; set; }
        
		[JsonProperty("KEYVALUE")]
        public string KeyValue { get; set; }
        [JsonProperty("TYPE")]
        public string Type { get; set; }
        [JsonProperty("PROCESSTYPE")]
        public string ProcessType { get; set; }
		[JsonProperty("TITLE")]
		public string Title { get; set; }
        [JsonProperty("DESCRIPTION")]
        public string Description { get; set; }

		/// <summary>
		/// The colour is stored as a hex string.
		/// </summary>
		[JsonProperty("STRIPHEXCOLOR")]
		public string StripHexColor { get; set; }
        /// <summary>
        /// These keys are in mixed case, unlike the upper-case keys elsewhere. Newtonsoft matches
        /// names case-insensitively when reading, but writes them exactly as given.
        /// </summary>
        [JsonProperty("ParentItemId")]
        public string ParentItemId { get; set; }
        [JsonProperty("ParentItemType")]
        public string ParentItemType { get; set; }

		[JsonProperty("CONTENT")]
		public ObservableDictionary<string, object> Content { get; set; }
        /// <summary>
        /// Has the same Dictionary&lt;object, object&gt; shape as
        /// AutoCompleteRequestResult.AutoCompleteContentToChange.
        /// </summary>
        [JsonProperty("AUTOCOMPLETECONTENT")]
        public Dictionary<object, object> AutoCompleteContent { get; set; }

        /// <summary>
        /// DateTime is a value type, so when TIMESTAMP is absent this stays at DateTime.MinValue.
        /// </summary>
        [JsonProperty("TIMESTAMP")]
        public DateTime TimeStamp { get; set; }
        [JsonProperty("ISREADONLY")]
        public bool IsReadOnly { get; set; }
        [JsonProperty("HasChildren")]
        public bool HasChildren { get; set; }
        [JsonProperty("ChildOpeningType")]
        public string ChildrenOpeningType { get; set; }
        [JsonProperty("NeedSaveConfirmation")]
        public bool NeedSaveConfirmation { get; set; }

        /// <summary>
        /// Has no JsonProperty attribute, so Newtonsoft reads and writes it under its own name,
        /// IsSync.
        /// </summary>
        public bool IsSync { get; set; }
        /// <summary>
        /// Each entry places one text at a column and row.
        /// </summary>
        [JsonProperty("DESCRIPTIONINGRID")]
        public List<FieldDescriptionInGrid> DescriptionInGrid { get; set; }
        
        [JsonProperty("ITEMMETHODS")]
        public List<Method> ItemMethods { get; set; }
	}
}
