/*
 * Extends the shared request result with a list of method codes read from the AVAILABLEMETHODCODES
 * JSON key.
 */
using System.Collections.Generic;
using Common.CoreStandard.Model;
using Newtonsoft.Json;

namespace WmsStandard.Model
{
    public class AvailableMethodsRequestResult : RequestResult
    {
        [JsonProperty("AVAILABLEMETHODCODES")]
        public List<string> AvailableMethodsCodes { get; set; }
    }
}
