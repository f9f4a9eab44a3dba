/*
 * Thin JSON wrappers over Newtonsoft's JsonConvert with its default settings.
 */
using Newtonsoft.Json;

namespace Common.CoreStandard.Helpers
{
    public static class SerializationHelper
    {
        public static string Serialize<T>(T value)
        {
            return JsonConvert.SerializeObject(value);
        }

        /// <summary>
        /// Empty text gives the type's default.
        /// </summary>
        public static T Deserialize<T>(string serialized)
        {
            // Whitespace-only text also counts as empty: "  " gives null for a class and 0 for
            // int.
            return string.IsNullOrWhiteSpace(serialized) ? default : JsonConvert.DeserializeObject<T>(serialized);
        }
    }
}
