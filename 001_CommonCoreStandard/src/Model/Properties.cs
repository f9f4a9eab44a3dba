/*
 * Json.NET maps each upper-case key of the reply onto a typed property, FWLIMIT as a decimal and
 * the two flags as booleans, while the status fields come from RequestResult.
 */
using Newtonsoft.Json;

namespace Common.CoreStandard.Model
{
    /// <summary>
    /// Server properties read after sign-in.
    /// </summary>
    public class Properties : RequestResult
    {
        [JsonProperty("ITVERSION")]
        public string ItVersion { get; set; }

        [JsonProperty("FWLIMIT")]
        public decimal FwLimit { get; set; }

        [JsonProperty("EXISTSHELPER")]
        public bool ExistsHelper { get; set; }

        [JsonProperty("USERTASKSACTIONS")]
        public bool UserTasksActions { get; set; }
    }
}
