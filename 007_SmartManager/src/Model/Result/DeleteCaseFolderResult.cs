/*
 * Reply to deleting a case folder, with only the ResultBase status fields.
 */
using Newtonsoft.Json;

namespace SmartManager.Model.Result
{
    public class DeleteCaseFolderResult : ResultBase
    {
        
    }
}
