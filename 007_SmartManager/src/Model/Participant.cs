/*
 * Holds a participant stored in Realm and read from JSON. The role arrives as RoleName and is
 * copied upper-cased into Role. ToDictionary writes the fields back out under the same keys.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Realms;

namespace SmartManager.Model
{
    public class Participant : RealmObject
    {
        private string _role;

        [JsonProperty("USERID")]
        public string UserId { get; set; }

        [JsonProperty("USERFIO")]
        public string UserFio { get; set; }

        [JsonProperty("NAME")]
        public string Name { get; set; }

        [JsonProperty("ROLE")]
        public string RoleName
        {
            get => _role;
            set
            {
                _role = value;
                // A null role gives a null Role, and "author" becomes "AUTHOR".
                Role = value?.ToUpper();
            }
        }

        public string Role { get; set; }

        public Participant()
        {
        }

        /// <summary>
        /// This constructor sets Role directly, so RoleName and UserFio are left unset.
        /// </summary>
        public Participant(string userId, string name, string role)
        {
            UserId = userId;
            Name = name;
            Role = role;
        }

        public Dictionary<string, object> ToDictionary()
        {
            // The "ROLE" entry carries the upper-cased Role rather than the raw RoleName that was
            // read under the same key.
            return new Dictionary<string, object>()
            {
                {"USERID", UserId},
                {"USERFIO", UserFio},
                {"NAME", Name},
                {"ROLE", Role},
            };
        }
    }
}
