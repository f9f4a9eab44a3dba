/*
 * Common JSON envelope for server replies: a SUCCESS flag plus optional success message, error
 * code and error message. The Result types inherit it, except TaskResult, which repeats these
 * fields itself.
 */
using Newtonsoft.Json;

namespace SmartManager.Model.Result
{
    public class ResultBase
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
