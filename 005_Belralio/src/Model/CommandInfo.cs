/*
 * Describes a bot command as read from JSON: its code, a description, row and column numbers, and
 * a sequence of argument strings.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Belralio.Model
{
    public class CommandInfo
    {
        [JsonProperty("CODE")]
        public string Code { get; set; }

        /// <summary>
        /// Filled from the DESCRIPTION key, not from a key named INFO.
        /// </summary>
        [JsonProperty("DESCRIPTION")]
        public string Info { get; set; }

        [JsonProperty("ROW")]
        public int Row { get; set; }

        [JsonProperty("COLUMN")]
        public int Column { get; set; }

        [JsonProperty("ARGUMENTS")]
        public IEnumerable<string> Arguments { get; set; }
    }
}
