/*
 * Response wrapper for one page of hubs, read from the EVENTS array together with the page size.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Belralio.Model
{
    public class HubsRequestResult : Common.CoreStandard.Model.RequestResult
    {
        [JsonProperty("EVENTS")]
        public List<Hub> Hubs { get; set; }

        [JsonProperty("PAGESIZE")]
        public int PageSize { get; set; }
    }
}
