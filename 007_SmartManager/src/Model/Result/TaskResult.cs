/*
 * Reply shape for task operations, with IDs for the task, its attachment and its report
 * attachment. It declares the same status fields as ResultBase directly instead of inheriting
 * them. SignTaskResult extends it.
 */
using Newtonsoft.Json;

namespace SmartManager.Model.Result
{
    public class TaskResult
    {
        [JsonProperty("ID")]
        public int Id { get; set; }

        [JsonProperty("AttachmentId")]
        public int AttachmentId { get; set; }

        [JsonProperty("ReportAttachmentId")]
        public int ReportAttachmentId { get; set; }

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
