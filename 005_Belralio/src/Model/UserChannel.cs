/*
 * Extends Channel with posting and active flags, plus a string read from the CABINETWIDGETCODE key
 * into WorkplaceId.
 */
using Newtonsoft.Json;

namespace Belralio.Model
{
    public class UserChannel : Channel
    {
        [JsonProperty("CANPOST")]
        public bool CanPost { get; set; }

        [JsonProperty("ACTIVE")]
        public bool Active { get; set; }

        [JsonProperty("CABINETWIDGETCODE")]
        public string WorkplaceId { get; set; }
    }
}
