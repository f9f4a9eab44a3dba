/*
 * Request result carrying the intent settings read from the INTENTSETTINGS JSON key.
 */
using Common.CoreStandard.Model;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace WmsStandard.Model
{
    public class IntentActionSettings : RequestResult
    {
        [JsonProperty("INTENTSETTINGS")]
        public List<IntentSettings> Settings { get; set; }
    }
}
