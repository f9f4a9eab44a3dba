/*
 * Reply to changing a case's status, holding only ResultBase status fields.
 */
using Newtonsoft.Json;

namespace SmartManager.Model.Result
{
    public class ChangeCaseStatusResult : ResultBase
    {
    }
}
