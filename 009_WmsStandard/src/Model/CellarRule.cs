/*
 * JSON-mapped rule holding a text, a field name and an integer aggregation function code.
 */
using Newtonsoft.Json;

namespace WmsStandard.Model
{
    public class CellarRule
    {
        [JsonProperty("TEXT")]
        public string Text { get; set; }
        [JsonProperty("AGGREGATIONFUNCTION")]
        public int AggregationFuction { get; set; }
        [JsonProperty("FIELD")]
        public string Field { get; set; }
    }
}
