/*
 * A hashtag value read from JSON together with its usage count.
 */
using Newtonsoft.Json;

namespace Belralio.Model
{
    public class HashTag : Common.CoreStandard.Model.RequestResult
    {
        [JsonProperty("VALUE")]
        public string Value { get; set; }

        /// <summary>
        /// USAGESQT maps to Count.
        /// </summary>
        [JsonProperty("USAGESQT")]
        public int Count { get; set; }
    }
}
