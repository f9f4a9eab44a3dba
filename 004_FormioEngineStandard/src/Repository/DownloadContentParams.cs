/*
 * Download parameters carrying only the file URL, serialized as "url".
 */
using Newtonsoft.Json;

namespace FormioEngineStandard.Repository
{
    public class DownloadContentParams
    {
        [JsonProperty("url")]
        public string Url { get; set; }
    }
}
