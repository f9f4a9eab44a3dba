/*
 * Result of running a chat command: it extends AddMessageResult with a forwarded message, nested
 * option lists, restrictions, a placeholder and a message type.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Belralio.Model.Messanger
{
    public class CommandRequestResult : AddMessageResult
    {
        [JsonProperty("FORWARD")]
        public Message Forward { get; set; }

        /// <summary>
        /// A list of lists of strings, kept nested exactly as in the JSON.
        /// </summary>
        [JsonProperty("OPTIONS")]
        public List<List<string>> Options { get; set; }

        [JsonProperty("RESTRICTIONS")]
        public string Restrictions { get; set; }

        [JsonProperty("PLACEHOLDER")]
        public string Placeholder { get; set; }

        [JsonProperty("MESSAGETYPE")]
        public string MessageType { get; set; }
    }
}
