/*
 * Response payload that lists the position kinds available for a process.
 */
using System.Collections.Generic;
using Common.CoreStandard.Model;
using Newtonsoft.Json;

namespace WmsStandard.Model
{
    public class ProcessPositionTypesRequestResult : RequestResult
    {
        [JsonProperty("PROCESSITEMTYPES")]
        public List<ProcessPositionType> PositionTypes { get; set; }

    }
}
