/*
 * Fetches the attachments of one table row by calling the server method WMS.GETATTACHMENTS with
 * the table name and key value.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Common.CoreStandard;
using WmsStandard.Model;

namespace WmsStandard.Repository
{
    public static class AttachmentRepository
    {
        public static Task<List<Attachment>> GetList(string table, string keyValue)
        {
            return WebServiceHelper.Execute<List<Attachment>>("WMS.GETATTACHMENTS", new { TableName = table, KeyValue = keyValue });
        }
    }
}
