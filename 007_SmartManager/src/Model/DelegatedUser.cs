/*
 * JSON shape pairing a delegated user's id with a display name.
 */
using Newtonsoft.Json;

namespace SmartManager.Model
{
    public class DelegatedUser
    {
        [JsonProperty("USERID")]
        public string UserId { get; set; }

        [JsonProperty("USERNAME")]
        public string Name { get; set; }
    }
}
