/*
 * Reply to changing case members, with only ResultBase success and error fields.
 */
using Newtonsoft.Json;

namespace SmartManager.Model.Result
{
    public class ChangeCaseMembersResult : ResultBase
    {
    }
}
