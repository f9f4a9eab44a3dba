/*
 * Holds a business object key stored in Realm and read from the server's upper-case JSON fields,
 * with a nested list of references, each carrying a key and a definition code. Preserve keeps all
 * members from being stripped, so JSON and Realm can still reach them.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Realms;

namespace SmartManager.Model
{
    [Preserve(AllMembers = true)]
    public class BusinessObjectKey : RealmObject
    {
        [JsonProperty("BUSINESSOBJECTKEY")]
        public int Key { get; set; }

        [JsonProperty("BUSINESSOBJECTDEFINITIONCODE")]
        public string DefinitionCode { get; set; }

        [JsonProperty("BUSINESSOBJECTDEFINITIONNAME")]
        public string DefinitionName { get; set; }

        [JsonProperty("BUSINESSOBJECTKEYTYPE")]
        public int BusinessObjectKeyType { get; set; }

        /// <summary>
        /// Getter-only because Realm supplies the list; it is filled by adding items, not by
        /// assigning a new list.
        /// </summary>
        [JsonProperty("REFERENCES")]
        public IList<BusinessObjectReference> References { get; }
    }

    /// <summary>
    /// A business object the key refers to.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class BusinessObjectReference : RealmObject
    {
        [JsonProperty("BUSINESSOBJECTKEY")]
        public int Key { get; set; }

        [JsonProperty("BUSINESSOBJECTDEFINITIONCODE")]
        public string DefinitionCode { get; set; }
    }
}
