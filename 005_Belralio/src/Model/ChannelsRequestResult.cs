/*
 * Extends the shared RequestResult with a list of Channel entries and a page size, read from the
 * CHANNELS and PAGESIZE keys.
 */
using System.Collections.Generic;
using Common.CoreStandard.Model;
using Newtonsoft.Json;

namespace Belralio.Model
{
    public class ChannelsRequestResult : RequestResult
    {
        [JsonProperty("CHANNELS")]
        public List<Channel> Channels { get; set; }

        [JsonProperty("PAGESIZE")]
        public int PageSize { get; set; }
    }
}
