/*
 * One tag of a hub list, pairing a hashtag name with a channel code and name.
 */
using Newtonsoft.Json;

namespace Belralio.Model
{
    public class ListTag
    {
        [JsonProperty("ID")]
        public int Id { get; set; }

        [JsonProperty("HASHTAGNAME")]
        public string Hashtag { get; set; }

        [JsonProperty("CHANNELCODE")]
        public string ChannelCode { get; set; }

        [JsonProperty("CHANNELNAME")]
        public string ChannelName { get; set; }
    }
}
