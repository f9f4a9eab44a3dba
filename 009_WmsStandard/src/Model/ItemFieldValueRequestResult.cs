/*
 * Response payload that carries a single item read back from a field-value request.
 */
using Common.CoreStandard.Model;
using Newtonsoft.Json;

namespace WmsStandard.Model
{
    public class ItemFieldValueRequestResult : RequestResult
    {
        [JsonProperty("ITEM")]
        public Item Item { get; set; }
    }
}
