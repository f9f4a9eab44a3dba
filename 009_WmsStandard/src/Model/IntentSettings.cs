/*
 * An action string and a string extra, read from the ACTION and STRINGEXTRA JSON keys.
 */
using Newtonsoft.Json;

namespace WmsStandard.Model
{
    public class IntentSettings
    {
        [JsonProperty("ACTION")]
        public string Action { get; set; }
        [JsonProperty("STRINGEXTRA")]
        public string StringExtra { get; set; }
    }
}
