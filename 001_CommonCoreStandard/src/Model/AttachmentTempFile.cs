using Newtonsoft.Json;

namespace Common.CoreStandard.Model
{
    /// <summary>
    /// A stored file the server prepared for download: its name on the server and its type.
    /// </summary>
    public class AttachmentTempFile
    {
        [JsonProperty("FILENAME")]
        public string FileName { get; set; }

        [JsonProperty("FILETYPE")]
        public string FileType { get; set; }
    }
}
