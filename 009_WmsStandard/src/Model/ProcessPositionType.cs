/*
 * One kind of process position, with an identifier, display name and tab image.
 */
using Newtonsoft.Json;

namespace WmsStandard.Model
{
    public class ProcessPositionType
    {
        [JsonProperty("ID")] public string Id { get; set; }
        [JsonProperty("NAME")] public string Name { get; set; }
        [JsonProperty("TABIMAGE")] public string TabImage { get; set; }
    }
}
