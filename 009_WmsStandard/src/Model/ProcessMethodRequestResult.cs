/*
 * Response payload for running a method on a process: the updated process, optional ZPL label text
 * and a reread flag.
 */
using Common.CoreStandard.Model;
using Newtonsoft.Json;

namespace WmsStandard.Model
{
    public class ProcessMethodRequestResult : RequestResult
    {

        [JsonProperty("PROCESS")]
        public Process Process { get; set; }

        [JsonProperty("ZPLLABEL")]
        public string ZplLabel { get; set; }

		[JsonProperty("REREAD")]
		public bool ReRead { get; set; }

    }
}
