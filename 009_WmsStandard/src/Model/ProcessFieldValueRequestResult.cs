/*
 * Response payload that carries one process read back after a field-value request.
 */
using Common.CoreStandard.Model;
using Newtonsoft.Json;

namespace WmsStandard.Model
{
    public class ProcessFieldValueRequestResult : RequestResult
    {
        [JsonProperty("PROCESS")] public Process Process { get; set; }
    }
}
