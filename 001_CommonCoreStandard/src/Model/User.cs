/*
 * Holds a user read from JSON: the PHOTO key passes through the PhotoName setter, which derives
 * PhotoUrl, while PhotoUrl, Color and ShortName are marked JsonIgnore and are never read from or
 * written to JSON.
 */
using Common.CoreStandard.Helpers;
using Newtonsoft.Json;

namespace Common.CoreStandard.Model
{
    public class User
    {
        private string _photoName;

        [JsonProperty("ID")]
        public string Id { get; set; }

        [JsonProperty("NAME")]
        public string Name { get; set; }

        /// <summary>
        /// Setting the photo name also sets PhotoUrl; no photo falls back to "profile.png".
        /// </summary>
        [JsonProperty("PHOTO")]
        public string PhotoName
        {
            get => _photoName;
            set
            {
                _photoName = value;
                // A non-empty name is turned into an address by GetContentFileUrl; the field keeps
                // the raw name either way.
                PhotoUrl = string.IsNullOrEmpty(value) ? "profile.png" : value.GetContentFileUrl();
            }
        }

        /// <summary>
        /// Starts as profile.png, so a user whose JSON has no PHOTO key still has a picture; only
        /// the PhotoName setter changes it.
        /// </summary>
        [JsonIgnore]
        public string PhotoUrl { get; private set; } = "profile.png";

        [JsonIgnore]
        public string Color => "#949AA5";

        [JsonIgnore]
        public string ShortName => Name;

        public override string ToString()
        {
            return Name;
        }
    }
}
