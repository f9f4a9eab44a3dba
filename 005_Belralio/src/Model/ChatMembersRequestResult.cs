/*
 * Response wrapper whose CHATMEMBERS array deserializes into ChatChannel items.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Belralio.Model
{
    public class ChatMembersRequestResult : Common.CoreStandard.Model.RequestResult
    {
        [JsonProperty("CHATMEMBERS")]
        public List<ChatChannel> Members { get; set; }
    }
}
