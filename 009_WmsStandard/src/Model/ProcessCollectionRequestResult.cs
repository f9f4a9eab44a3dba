/*
 * Response payload for one page of processes. Besides the list, it carries field definitions per
 * process type, a flag for further pages, total and remaining counts, and whether to show a load
 * title.
 */
using System.Collections.Generic;
using Common.CoreStandard.Model;
using Newtonsoft.Json;

namespace WmsStandard.Model
{
    public class ProcessCollectionRequestResult : RequestResult
    {
        [JsonProperty("COLLECTION")] public List<Process> ProcessesList { get; set; }
        /// <summary>
        /// Keyed by a string that identifies a process kind, each entry lists the content fields
        /// that kind uses.
        /// </summary>
        [JsonProperty("PROCESSESPROPERTIES")] public Dictionary<string, List<ContentField>> ProcessesProperties { get; set; }
        [JsonProperty("HASMOREDATA")] public bool HasMoreData { get; set; }
        [JsonProperty("PROCQT")]
        public int TotalProcessCount { get; set; }
        [JsonProperty("RMPROCQT")]
        public int RemainProcessCount { get; set; }
        [JsonProperty("SHOWLOAD")]
        public bool ShowLoadQuantity { get; set; }
        [JsonProperty("LOADTITLE")]
        public string LoadTitle { get; set; }

        public ProcessCollectionRequestResult()
        {
            // The list starts empty, so a response without COLLECTION gives an empty list instead
            // of null.
            ProcessesList = new List<Process>();
        }

    }
}
