/*
 * Response wrapper whose CHATS array deserializes into Chat items.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Belralio.Model
{
    public class ChatsRequestResult : Common.CoreStandard.Model.RequestResult
    {
        [JsonProperty("CHATS")]
        public List<Chat> Chats { get; set; }
    }
}
