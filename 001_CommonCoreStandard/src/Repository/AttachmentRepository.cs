using System.Threading.Tasks;
using Common.CoreStandard.Model;

namespace Common.CoreStandard.Repository
{
    public static class AttachmentRepository
    {
        /// <summary>
        /// Prepares attachment number ndor for download; its FileName then gives the download address.
        /// </summary>
        public static Task<AttachmentTempFile> LoadTempFile(string table, string keyValue, int ndor)
        {
            return WebServiceHelper.Execute<AttachmentTempFile>("GETATTACHMENT", new { TableName = table, KeyValue = keyValue, NDOR = ndor, DoOptimization = false });
        }
    }
}
