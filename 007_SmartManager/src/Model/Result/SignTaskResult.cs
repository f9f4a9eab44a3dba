/*
 * Reply to signing a task. It extends TaskResult with attachment and report signatures, a message,
 * and two file names. ToDictionary turns the parsed reply back into a key-value map, for example
 * to pass it on elsewhere.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace SmartManager.Model.Result
{
    public class SignTaskResult : TaskResult
    {
        [JsonProperty("AttachmentSignature")]
        public string AttachmentSignature { get; set; }

        [JsonProperty("ReportSignature")]
        public string ReportSignature { get; set; }

        [JsonProperty("MESSAGE")]
        public string Message { get; set; }

        [JsonProperty("AttachmentFilename")]
        public string AttachmentFileName { get; set; }

        [JsonProperty("ReportAttachmentFilename")]
        public string ReportAttachmentFileName { get; set; }

        /// <summary>
        /// The keys reuse the JSON property names, so the map mirrors the incoming JSON. Id,
        /// AttachmentId and ReportAttachmentId come from TaskResult. AttachmentFileName and
        /// ReportAttachmentFileName are not part of the map.
        /// </summary>
        public Dictionary<string, object> ToDictionary()
        {
            return new Dictionary<string, object>()
            {
                {"AttachmentSignature", AttachmentSignature },
                {"ReportSignature", ReportSignature },
                {"MESSAGE", Message },
                {"ID", Id },
                {"ReportAttachmentId", ReportAttachmentId },
                {"SUCCESS", Success },
                {"SUCCESSMESSAGE", SuccessMessage },
                {"ERRORCODE", ErrorCode },
                {"ERRORMESSAGE", ErrorMessage },
                {"AttachmentId", AttachmentId },
            };
        }

    }
}
