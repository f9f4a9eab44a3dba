/*
 * Reads a barcode prefix from PREFIX and, from INCLPREF, whether content includes that prefix.
 */
using Newtonsoft.Json;

namespace WmsStandard.Model
{
    public class BarcodePrefix
    {
        [JsonProperty("PREFIX")]
        public string Prefix { get; set; }

        [JsonProperty("INCLPREF")]
        public bool ContentIncludesPrefix { get; set; }
    }
}
