/*
 * Pairs a request outcome with download parameters, the JSON shape the download strategy both
 * reads from the server and builds itself.
 */
using Common.CoreStandard.Model;

using Newtonsoft.Json;

namespace FormioEngineStandard.Repository
{
    public class DownloadContentRequestResult
    {
        [JsonProperty("requestResult")]
        public RequestResult RequestResult { get; set; }

        [JsonProperty("downloadContentParams")]
        public DownloadContentParams DownloadContentParams { get; set; }
    }
}
