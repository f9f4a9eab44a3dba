/*
 * Chat as read from JSON: identity, theme, the latest message with its timestamp, notification
 * flag, dialog flag, and a nested member list.
 */
using System;
using Newtonsoft.Json;

namespace Belralio.Model
{
    public class Chat
    {
        [JsonProperty("ID")]
        public string Id { get; set; }

        [JsonProperty("ICON")]
        public string Icon { get; set; }

        /// <summary>
        /// ICHANNEL holds the code of the channel that started the chat.
        /// </summary>
        [JsonProperty("ICHANNEL")]
        public string InitiatorChannelCode { get; set; }

        [JsonProperty("THEME")]
        public string Theme { get; set; }

        [JsonProperty("LMESSAGE")]
        public string LastMessage { get; set; }

        [JsonProperty("NOTIFY")]
        public bool IsNotificationSubscribed { get; set; }

        [JsonProperty("LMTS")]
        public DateTime LastMessageTimeStamp { get; set; }

        [JsonProperty("ISDIALOG")]
        public bool IsDialog { get; set; }

        /// <summary>
        /// MEMBERS is a nested result object, not a bare array; its member list sits under
        /// CHATMEMBERS.
        /// </summary>
        [JsonProperty("MEMBERS")]
        public ChatMembersRequestResult Members { get; set; }
    }
}
