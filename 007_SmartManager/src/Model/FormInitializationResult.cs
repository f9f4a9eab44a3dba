/*
 * Holds the form setup data read from a JSON response and stored in Realm. Components, submission,
 * properties and custom styles each stay as a single unparsed string.
 */
using Realms;
using Newtonsoft.Json;

namespace SmartManager.Model
{
    public class FormInitializationResult : RealmObject
    {
		/// <summary>
		/// Read from the "UNFORMIO" key rather than a key matching the property name.
		/// </summary>
		[JsonProperty("UNFORMIO")]
		public string FormCode { get; set; }

        [JsonProperty("COMPONENTS")]
        public string Components { get; set; }

        [JsonProperty("SUBMISSION")]
        public string Submission { get; set; }

        [JsonProperty("PROPERTIES")]
        public string Properties { get; set; }

        /// <summary>
        /// Unlike the other keys, this one is matched in camel case.
        /// </summary>
        [JsonProperty("customStyles")]
        public string CustomStyles { get; set; }
    }
}
