/*
 * Reply to adding a case to a folder, with only ResultBase fields.
 */
using Newtonsoft.Json;

namespace SmartManager.Model.Result
{
    public class AddCaseToFolderResult : ResultBase
    {
        
    }
}
