/*
 * Response payload for an item scan. It can carry a whole item page (a nested collection result),
 * the item to jump to, and flags that tell the caller whether to reread, open the edit screen or
 * open child positions.
 */
using Common.CoreStandard.Model;
using Newtonsoft.Json;

namespace WmsStandard.Model
{
    public class ItemScanRequestResult : RequestResult
    {
        [JsonProperty("ITEMCOLLECTION")]
        public ProcessItemCollectionRequestResult ItemList { get; set; }

        [JsonProperty("ITEMTOLOCATE")]
        public Item ItemToLocate { get; set; }

        [JsonProperty("REREAD")]
        public bool ReRead { get; set; }

        [JsonProperty("SHOWEDITSCREEN")]
        public bool ShowEditScreen { get; set; }

        [JsonProperty("OPENCHILDPOS")]
        public bool OpenChildPositions { get; set; }
       
    }
}
