/*
 * Reply to adding an attachment: ResultBase status plus the new ID.
 */
using Newtonsoft.Json;

namespace SmartManager.Model.Result
{
    public class AddAttachmentResult : ResultBase
    {
        [JsonProperty("ID")]
        public int Id { get; set; }
    }
}
