/*
 * Reply to deleting an attachment, holding only ResultBase status fields.
 */
using Newtonsoft.Json;

namespace SmartManager.Model.Result
{
    public class DeleteAttachmentResult : ResultBase
    {
    }
}
