/*
 * Wrapper for a COMMANDS list; unlike its siblings it does not derive from RequestResult.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Belralio.Model
{
    public class CommandInfoRequestResult
    {
        [JsonProperty("COMMANDS")]
        public List<CommandInfo> Commands { get; set; }
    }
}
