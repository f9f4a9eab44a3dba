/*
 * Holds a participant with only an id and a name, stored in Realm. ToDictionary maps both back to
 * the JSON keys used to read them.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Realms;

namespace SmartManager.Model
{
    public class SimpleParticipant : RealmObject
    {
        /// <summary>
        /// Read from "ID", not "USERID" as in Participant.
        /// </summary>
        [JsonProperty("ID")]
        public string UserId { get; set; }

        [JsonProperty("NAME")]
        public string Name { get; set; }

        public SimpleParticipant()
        {
        }

        public SimpleParticipant(string userId, string name)
        {
            UserId = userId;
            Name = name;
        }

        /// <summary>
        /// Keys match the JsonProperty names, so the dictionary mirrors the incoming JSON shape.
        /// </summary>
        public Dictionary<string, object> ToDictionary()
        {
            return new Dictionary<string, object>()
            {
                {"ID", UserId},
                {"NAME", Name},
            };
        }
    }
}
