/*
 * Reply to saving a view date, with only ResultBase status fields.
 */
using Newtonsoft.Json;

namespace SmartManager.Model.Result
{
    public class SaveViewDateResult : ResultBase
    {
    }
}
