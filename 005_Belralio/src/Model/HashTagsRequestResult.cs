/*
 * Response wrapper whose HASHTAGS array deserializes into HashTag items.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Belralio.Model
{
    public class HashTagsRequestResult : Common.CoreStandard.Model.RequestResult
    {
        [JsonProperty("HASHTAGS")]
        public List<HashTag> HashTags { get; set; }
    }
}
