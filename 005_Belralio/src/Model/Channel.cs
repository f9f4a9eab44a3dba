/*
 * Carries a channel's profile as read from JSON with uppercase keys: text fields, counters,
 * contact details and flags. Several property names differ from their keys, so search by the key
 * string when matching server fields.
 */
using Newtonsoft.Json;

namespace Belralio.Model
{
    public class Channel
    {
        [JsonProperty("CODE")]
        public string Code { get; set; }

        [JsonProperty("DESCRIPTION")]
        public string Description { get; set; }

        [JsonProperty("NAME")]
        public string Name { get; set; }

        [JsonProperty("ICON")]
        public string Icon { get; set; }

        [JsonProperty("FOLLOWING")]
        public int Following { get; set; }

        [JsonProperty("FOLLOWERS")]
        public int Followers { get; set; }

        /// <summary>
        /// Filled from the LIKES key; nothing in its key mentions favorites.
        /// </summary>
        [JsonProperty("LIKES")]
        public int FavoritesCount { get; set; }

        /// <summary>
        /// Filled from the NOTICES key.
        /// </summary>
        [JsonProperty("NOTICES")]
        public int NotificationsCount{ get; set; }

        /// <summary>
        /// Filled from the HUBSQT key.
        /// </summary>
        [JsonProperty("HUBSQT")]
        public int HubCount { get; set; }

        [JsonProperty("SKYPE")]
        public string Skype{ get; set; }

        [JsonProperty("MOBILE")]
        public string Mobile{ get; set; }

        /// <summary>
        /// Filled from the COLOR key, stored as a string.
        /// </summary>
        [JsonProperty("COLOR")]
        public string AvatarColor{ get; set; }

        [JsonProperty("EMAIL")]
        public string Email { get; set; }

        [JsonProperty("MESSAGING")]
        public bool Messaging { get; set; }

        [JsonProperty("ISSUBSCRIPTED")]
        public bool IsSubscripted { get; set; }

        /// <summary>
        /// Filled from the NOTIFY key.
        /// </summary>
        [JsonProperty("NOTIFY")]
        public bool IsNotificationSubscribed { get; set; }

        [JsonProperty("ISBOT")]
        public bool IsBot { get; set; }
    }
}
