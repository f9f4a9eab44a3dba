/*
 * One chat participant read from JSON: channel code and name, icon, and whether the participant is
 * a bot.
 */
using Common.CoreStandard.Helpers;
using Common.CoreStandard.Model;
using Newtonsoft.Json;

namespace Belralio.Model
{
    public class ChatChannel
    {
        [JsonProperty("CHANNEL")]
        public string Code { get; set; }

        [JsonProperty("CHANNELNAME")]
        public string Name { get; set; }

        [JsonProperty("ICON")]
        public string Icon { get; set; }

        /// <summary>
        /// Unlike ChannelTag and Notification, there is no placeholder for an empty Icon; the
        /// result is whatever GetContentFileUrl returns for it.
        /// </summary>
        public string IconUrl => Icon.GetContentFileUrl();

        [JsonProperty("ISBOT")]
        public bool IsBot { get; set; }
    }
}
