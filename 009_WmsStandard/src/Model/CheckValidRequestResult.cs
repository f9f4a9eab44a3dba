/*
 * Request result for a validity check that adds the REREAD flag read from JSON.
 */
using Common.CoreStandard.Model;
using Newtonsoft.Json;

namespace WmsStandard.Model
{
    public class CheckValidRequestResult: RequestResult
    {
        [JsonProperty("REREAD")]
        public bool ReRead { get; set; }
    }
}
