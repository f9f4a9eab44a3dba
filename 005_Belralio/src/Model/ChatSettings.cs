/*
 * Chat settings read from JSON: a nested member list, the notification subscription flag, and the
 * chat theme.
 */
using Newtonsoft.Json;

namespace Belralio.Model
{
    public class ChatSettings : Common.CoreStandard.Model.RequestResult
    {
        [JsonProperty("MEMBERS")]
        public ChatMembersRequestResult Members { get; set; }

        [JsonProperty("NOTIFY")]
        public bool IsNotificationSubscribed { get; set; }

        [JsonProperty("THEME")]
        public string Theme { get; set; }
    }
}
