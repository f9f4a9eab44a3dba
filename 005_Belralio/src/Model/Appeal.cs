/*
 * Holds one appeal entry read from the JSON keys ID and NAME.
 */
using Newtonsoft.Json;

namespace Belralio.Model
{
    public class Appeal
    {
        [JsonProperty("ID")]
        public int Id { get; set; }

        [JsonProperty("NAME")]
        public string Name { get; set; }
    }
}
