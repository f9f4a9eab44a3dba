/*
 * One chat message read from JSON: ids, author channel, avatar color, content, and timestamp.
 */
using System;
using Newtonsoft.Json;

namespace Belralio.Model
{
    public class Message
    {
        [JsonProperty("ID")]
        public string Id { get; set; }

        [JsonProperty("COLOR")]
        public string AvatarColor { get; set; }

        [JsonProperty("CHATID")]
        public string ChatId { get; set; }

        [JsonProperty("USERID")]
        public string UserId { get; set; }

        /// <summary>
        /// CONTENT maps to Description.
        /// </summary>
        [JsonProperty("CONTENT")]
        public string Description { get; set; }

        [JsonProperty("ICON")]
        public string Icon { get; set; }

        [JsonProperty("CHANNELNAME")]
        public string ChannelName { get; set; }

        /// <summary>
        /// CHANNEL holds the code; CHANNELNAME holds the display name.
        /// </summary>
        [JsonProperty("CHANNEL")]
        public string ChannelCode { get; set; }

        [JsonProperty("TIMESTAMP")]
        public DateTime TimeStamp { get; set; }
    }
}
