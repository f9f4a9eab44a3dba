using Newtonsoft.Json;

namespace Common.CoreStandard.Model
{
    /// <summary>
    /// The server's global signature setting.
    /// </summary>
    public class GlSign : RequestResult
    {
        /// <summary>
        /// True when the server signs with test certification centres.
        /// </summary>
        [JsonProperty("ISTEST")]
        public bool IsTest { get; set; }
    }
}
