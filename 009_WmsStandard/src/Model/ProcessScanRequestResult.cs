/*
 * Response payload for a process scan. It can carry a full page of processes, the process to jump
 * to, and flags to reread, open the edit screen or open positions.
 */
using Common.CoreStandard.Model;
using Newtonsoft.Json;

namespace WmsStandard.Model
{
    public class ProcessScanRequestResult : RequestResult
    {
        [JsonProperty("PROCESSCOLLECTION")]
        public ProcessCollectionRequestResult ProcessList { get; set; }

        [JsonProperty("PROCESSTOLOCATE")]
        public Process ProcessToLocate { get; set; }

        [JsonProperty("REREAD")]
        public bool ReRead { get; set; }

        [JsonProperty("SHOWEDITSCREEN")]
        public bool ShowEditScreen { get; set; }

        [JsonProperty("OPENPOSITIONS")]
        public bool OpenPositions { get; set; }

    }
}
