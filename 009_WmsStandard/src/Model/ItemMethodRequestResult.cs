/*
 * Response payload for running a method on an item: the resulting item, an optional ZPL label text
 * and a flag asking the caller to read data again.
 */
using Common.CoreStandard.Model;
using Newtonsoft.Json;

namespace WmsStandard.Model
{
    public class ItemMethodRequestResult : RequestResult
    {

        [JsonProperty("ITEM")]
        public Item Item { get; set; }

        [JsonProperty("ZPLLABEL")]
        public string ZplLabel { get; set; }
        
        [JsonProperty("REREAD")]
        public bool ReRead { get; set; }

    }
}
