/*
 * Reply to adding a comment, with only the ResultBase status fields.
 */
using Newtonsoft.Json;

namespace SmartManager.Model.Result
{
    public class AddCommentResult : ResultBase
    {

    }
}
