/*
 * Reply to marking a task favorite, with only ResultBase fields.
 */
using Newtonsoft.Json;

namespace SmartManager.Model.Result
{
    public class TaskFavoriteResult : ResultBase
    {
    }
}
