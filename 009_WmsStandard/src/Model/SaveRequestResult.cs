using Common.CoreStandard.Model;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace WmsStandard.Model
{
    /// <summary>
    /// Request result for saving a document or an item
    /// </summary>
    public class SaveRequestResult : RequestResult
    {
        /// <summary>
        /// Labels the server asks to print after a successful save; may be null when none are
        /// returned.
        /// </summary>
        [JsonProperty("PRINTLABELS")]
        public List<string> PrintLabels { get; set; }
    }
}
