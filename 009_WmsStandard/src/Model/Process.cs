/*
 * JSON model of one process (a document) as exchanged with the server and stored locally. It holds
 * header values, a dynamic Content dictionary of field values, its items, grid descriptions and
 * the methods that can be run on it. The Realm wrapper types serialize whole Process objects to
 * JSON strings and re-serialize them when Content raises ElementChanged.
 */
using System;
using System.Collections.Generic;
using Common.CoreStandard.Tools;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WmsStandard.Model
{
    public class Process
    {
        /// <summary>
        /// Id and Items are explicitly null by default, so a process built locally has no server
        /// identity or item list until one is assigned.
        /// </summary>
        [JsonProperty("ID")] public string Id { get; set; } = null;
        [JsonProperty("KEYVALUE")] public string KeyValue { get; set; }
        [JsonProperty("TYPE")] public string Type { get; set; }
        [JsonProperty("QRCODE")] public string QrCode { get; set; }
        [JsonProperty("DESCRIPTION")] public string Description { get; set; }

        [JsonProperty("CONTENT")]
        public ObservableDictionary<string, object> Content { get; set; }

        [JsonProperty("AUTOCOMPLETECONTENT")]
        public Dictionary<object, object> AutoCompleteContent { get; set; }

        [JsonProperty("TITLE")] public string Title { get; set; }
        [JsonProperty("ISREADONLY")] public bool IsReadOnly { get; set; }

        /// <summary>
        /// This key is mixed case, unlike the upper-case keys around it.
        /// </summary>
        [JsonProperty("NeedSaveConfirmation")]
        public bool NeedSaveConfirmation { get; set; }

        [JsonProperty("ITEMS")] public List<Item> Items { get; set; } = null;
        /// <summary>
        /// TimeStamp is a non-nullable DateTime, so it stays DateTime.MinValue when the JSON has no
        /// TIMESTAMP.
        /// </summary>
        [JsonProperty("TIMESTAMP")] public DateTime TimeStamp { get; set; }

        [JsonProperty("STRIPHEXCOLOR")]
        public string StripHexColor { get; set; }

        /// <summary>
        /// IsSync has no JsonProperty attribute, so it is written under its own name "IsSync".
        /// </summary>
        public bool IsSync { get; set; }

        [JsonProperty("DESCRIPTIONINGRID")]
        public List<FieldDescriptionInGrid> DescriptionInGrid { get; set; }

        [JsonProperty("ADDITIONALKEYS")]
        public Dictionary<string, object> AdditionalKeys { get; set; }

        [JsonProperty("PROCESSMETHODS")]
        public List<Method> ProcessMethods { get; set; }

        public Process()
        {
            // Content is created here so a freshly constructed Process has a dictionary that
            // handlers can subscribe to and fields can be added to.
            Content = new ObservableDictionary<string, object>();
        }
    }
}
