/*
 * Attachment metadata reply: file name, file type, a long ID, and whether a PDF copy exists, taken
 * from the JSON PDF flag.
 */
using Newtonsoft.Json;

namespace SmartManager.Model.Result
{
    public class GetAttachmentResult : ResultBase
    {
        [JsonProperty("FILENAME")]
        public string FileName { get; set; }

        [JsonProperty("FILETYPE")]
        public string FileType { get; set; }

        [JsonProperty("ID")]
        public long Id { get; set; }

        [JsonProperty("PDF")]
        public bool HasPdfCopy { get; set; }
    }
}
