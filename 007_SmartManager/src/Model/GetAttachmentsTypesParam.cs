/*
 * Builds the request parameter that names a business object. It is serialized with the object
 * nested under the "OBJECT" key.
 */
using Newtonsoft.Json;

namespace SmartManager.Model
{
    public class GetAttachmentsTypesParam
    {
        [JsonProperty("OBJECT")] public BusinessObject BusinessObject { get; set; }
    }

    /// <summary>
    /// Identifies one business object; every property is written under its upper-case JSON key.
    /// </summary>
    public class BusinessObject
    {
        [JsonProperty("TYPE")]
        public string Type { get; set; }

        [JsonProperty("ID")]
        public int Id { get; set; }

        [JsonProperty("ARSO")]
        public string Arso { get; set; }

        [JsonProperty("KEYVALUE")]
        public string KeyValue { get; set; }

        [JsonProperty("KIDCOPY")]
        public string KidCopy { get; set; }

        [JsonProperty("BUSINESSOBJECTDEFINITIONCODE")]
        public string BusinessObjectDefinitionCode { get; set; }

        /// <summary>
        /// Key and key type are integers, while KeyValue is kept as text.
        /// </summary>
        [JsonProperty("BUSINESSOBJECTKEY")]
        public int BusinessObjectKey { get; set; }

        [JsonProperty("BUSINESSOBJECTKEYTYPE")]
        public int BusineesObjectKeyType { get; set; }

    }
}
