/*
 * Result of setting an avatar, returning the stored image code.
 */
using Newtonsoft.Json;

namespace Belralio.Model
{
    public class SetAvatarRequestResult : Common.CoreStandard.Model.RequestResult
    {
        [JsonProperty("IMAGECODE")]
        public string ImageCode { get; set; }
    }
}
