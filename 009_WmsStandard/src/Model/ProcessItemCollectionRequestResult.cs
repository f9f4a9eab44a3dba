/*
 * Response payload for one page of process positions (items). It mirrors the process collection
 * result: the items, field definitions per key, a more-data flag, total and remaining position
 * counts and load display options.
 */
using System.Collections.Generic;
using Common.CoreStandard.Model;
using Newtonsoft.Json;

namespace WmsStandard.Model
{
    public class ProcessItemCollectionRequestResult : RequestResult
    {
        [JsonProperty("COLLECTION")] public List<Item> ProcessPositionsList { get; set; }
        [JsonProperty("PROCESSITEMSPROPERTIES")] public Dictionary<string, List<ContentField>> ProcessItemsProperties { get; set; }
        [JsonProperty("HASMOREDATA")] public bool HasMoreData { get; set; }
        [JsonProperty("POSQT")]
        public int TotalPositionQuantity { get; set; }
        [JsonProperty("RMPOSQT")]
        public int RemainPositionQuantity { get; set; }
        [JsonProperty("SHOWLOAD")]
        public bool ShowLoadQuantity { get; set; }
        [JsonProperty("LOADTITLE")]
        public string LoadTitle { get; set; }
        public ProcessItemCollectionRequestResult()
        {
            // The list starts empty, so a response without COLLECTION still gives callers a list
            // to enumerate.
            ProcessPositionsList = new List<Item>();
        }

    }
}
