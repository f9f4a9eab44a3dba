/*
 * Response wrapper for one page of messages, with the MESSAGES array and the PAGESIZE used for
 * that page.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Belralio.Model
{
    public class MessagesRequestResult : Common.CoreStandard.Model.RequestResult
    {
        [JsonProperty("MESSAGES")]
        public List<Message> Messages { get; set; }

        [JsonProperty("PAGESIZE")]
        public int PageSize { get; set; }
    }
}
