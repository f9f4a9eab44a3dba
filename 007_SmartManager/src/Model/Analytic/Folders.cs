/*
 * Realm-stored analytics folder read from the JSON keys ID and NAME. Id is the primary key, so
 * each folder Id is unique in the database.
 */
using Newtonsoft.Json;
using Realms;

namespace SmartManager.Model.Analytic
{
    [Preserve(AllMembers = true)]
    public class Folders : RealmObject
    {
        [WovenProperty]
        [PrimaryKey]
        [JsonProperty("ID")]
        [Preserve]
        public string Id { get; set; }

        [WovenProperty]
        [JsonProperty("NAME")]
        [Preserve]
        public string Name { get; set; }

    }
}
