/*
 * Result of adding a message, carrying the stored message under MESSAGE.
 */
using Newtonsoft.Json;

namespace Belralio.Model
{
    public class AddMessageResult : Common.CoreStandard.Model.RequestResult
    {
        [JsonProperty("MESSAGE")]
        public Message Message { get; set; }
    }
}
