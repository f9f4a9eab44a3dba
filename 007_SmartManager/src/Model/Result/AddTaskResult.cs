/*
 * Reply to creating a task: ResultBase status plus the created ID.
 */
using Newtonsoft.Json;

namespace SmartManager.Model.Result
{
    public class AddTaskResult : ResultBase
    {
        [JsonProperty("ID")]
        public int Id { get; set; }
    }
}
