/*
 * Crash details sent to the server, and a wrapper that posts any object under a DATA field.
 */
using Newtonsoft.Json;

namespace Common.CoreStandard.Model
{
    public class CrashReport
    {
        [JsonProperty("MESSAGE")]
        public string Message { get; set; }

        [JsonProperty("STACKTRACE")]
        public string StackTrace { get; set; }

        [JsonProperty("APPVERSION")]
        public string AppVersion { get; set; }

        [JsonProperty("DEVICE")]
        public string Device { get; set; }
    }

    /// <summary>
    /// Wraps a posted object as {"DATA": ...}.
    /// </summary>
    public class PostData<T>
    {
        /// <summary>
        /// With T as CrashReport, the report's fields appear nested inside DATA.
        /// </summary>
        public PostData(T data)
        {
            Data = data;
        }

        [JsonProperty("DATA")]
        public T Data { get; set; }
    }
}
