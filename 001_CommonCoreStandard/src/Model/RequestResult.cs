/*
 * Json.NET fills these four status fields from the upper-case keys of a reply; Properties and
 * UserParameters inherit them, so each of those reply types carries the same status.
 */
using Newtonsoft.Json;

namespace Common.CoreStandard.Model
{
    /// <summary>
    /// Status fields of a server reply.
    /// </summary>
    public class RequestResult
    {
        [JsonProperty("SUCCESS")]
        public bool Success { get; set; }

        [JsonProperty("SUCCESSMESSAGE")]
        public string SuccessMessage { get; set; }

        [JsonProperty("ERRORCODE")]
        public string ErrorCode { get; set; }

        [JsonProperty("ERRORMESSAGE")]
        public string ErrorMessage { get; set; }
    }
}
