/*
 * Holds one analytics result read from JSON as a Realm object keyed by Id, with the VIEW value
 * read into a Chart object.
 */
namespace SmartManager.Model
{
    [Realms.Preserve(AllMembers = true)]
    public class AnalyticsDetails: Realms.RealmObject
    {
        [Realms.PrimaryKey]
        [Newtonsoft.Json.JsonProperty("ID")]
        public string Id { get; set; }
        [Newtonsoft.Json.JsonProperty("NAME")]
        public string Name { get; set; }
        [Newtonsoft.Json.JsonProperty("RESULT")]
        public string Result { get; set; }
        [Newtonsoft.Json.JsonProperty("VIEW")]
        public Chart Chart { get; set; }
    }
}
