/*
 * Reply to completing a task, with only ResultBase status fields.
 */
using Newtonsoft.Json;

namespace SmartManager.Model.Result
{
    public class TaskCompleteResult : ResultBase
    {
    }
}
