/*
 * Result of adding a chat: the new id under ID and the chat itself under CHAT.
 */
using Newtonsoft.Json;

namespace Belralio.Model
{
    public class AddChatResult : Common.CoreStandard.Model.RequestResult
    {
        [JsonProperty("ID")]
        public string Id { get; set; }

        [JsonProperty("CHAT")]
        public Chat Chat { get; set; }
    }
}
