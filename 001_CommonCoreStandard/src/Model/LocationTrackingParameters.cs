using Newtonsoft.Json;

namespace Common.CoreStandard.Model
{
    /// <summary>
    /// Whether and how often the device reports its location.
    /// </summary>
    public class LocationTrackingParameters : RequestResult
    {
        [JsonProperty("ENABLED")]
        public bool Enabled { get; set; }

        /// <summary>
        /// Seconds between two reports.
        /// </summary>
        [JsonProperty("INTERVAL")]
        public int Interval { get; set; }
    }
}
