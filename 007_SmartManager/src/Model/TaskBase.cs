/*
 * Holds a task's id and name, stored in Realm and read from JSON.
 */
using Newtonsoft.Json;
using Realms;

namespace SmartManager.Model
{
    public class TaskBase : RealmObject
    {
        [JsonProperty("ID")]
        public int Id { get; set; }

        [JsonProperty("NAME")]
        public string Name { get; set; }
    }
}
