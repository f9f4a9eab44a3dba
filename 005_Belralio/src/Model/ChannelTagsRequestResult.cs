/*
 * Response wrapper whose TAGS array deserializes into ChannelTag items.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Belralio.Model
{
    public class ChannelTagsRequestResult : Common.CoreStandard.Model.RequestResult
    {
        [JsonProperty("TAGS")]
        public List<ChannelTag> Tags { get; set; }
    }
}
