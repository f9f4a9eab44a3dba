/*
 * Describes a channel type read from JSON. Its Id is a string, not an integer, and Sort is an
 * integer.
 */
using Newtonsoft.Json;

namespace Belralio.Model
{
    public class ChannelType
    {
        [JsonProperty("ID")]
        public string Id { get; set; }
        
        [JsonProperty("NAME")]
        public string Name { get; set; }

        [JsonProperty("ICON")]
        public string Icon { get; set; }

        [JsonProperty("SORT")]
        public int Sort { get; set; }
    }
}
