/*
 * Static helpers for attachments: listing those for a table and key value, fetching one by number,
 * and adding a file to a process or a position. Adding takes two steps in order. First the local
 * file is uploaded through the IFileUploader obtained from DependencyService. Then a web service
 * call registers the returned server path together with the original file name.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Common.CoreStandard;
using Common.CoreStandard.Helpers;
using Common.CoreStandard.Model;
using Common.CoreStandard.Tools;
using Xamarin.Forms;
using WmsStandard.Model;
using System.IO;
using System;
using WmsStandard;

namespace WmsStandard.Repository
{
    public static class OriginalRepository
    {
        public static Task<List<Attachment>> LoadOriginals(string keyValue, string tableName)
        {
            return AttachmentRepository.GetList(tableName, keyValue);
        }

        /// <summary>
        /// Calls GETATTACHMENT with optimization switched off, passing ndor as NDOR alongside the
        /// table and key value.
        /// </summary>
        public static Task<AttachmentTempFile> LoadOriginal(string keyValue, int ndor, string tableName)
        {
            return WebServiceHelper.Execute<AttachmentTempFile>("GETATTACHMENT",
                new { TableName = tableName, KeyValue = keyValue, NDOR = ndor, DoOptimization = false });
        }

        public static async Task<RequestResult> ProcessAddAttachment(Process process, string table,
                string keyValue,
                string localFilePath,
                string type = "")
        {
            // Only the name part of the path is sent; for example, a path ending in photo.jpg
            // gives photo.jpg.
            string fileName = Path.GetFileName(localFilePath);
            // The upload must finish before the service call, because that call sends the path the
            // uploader returns. If the upload throws, nothing is registered.
            string uploadedFilePath = await DependencyService.Get<IFileUploader>().UploadFile(localFilePath);
            var addAttachmentResult =
                 await WebServiceHelper.Execute<RequestResult>("WMS.PROCESS.ADDATTACHMENT", new { Process = process, Table = table, KeyValue = keyValue, FileName = fileName, FilePath = uploadedFilePath, Type = type });

            return addAttachmentResult;
        }

        /// <summary>
        /// Follows the same flow as ProcessAddAttachment, but sends the Item instead of the Process
        /// to WMS.POSITION.ADDATTACHMENT.
        /// </summary>
        public static async Task<RequestResult> ProcessPositionAddAttachment(Item item, string table,
                string keyValue,
                string localFilePath,
                string type = "")
        {
            string fileName = Path.GetFileName(localFilePath);
            string uploadedFilePath = await DependencyService.Get<IFileUploader>().UploadFile(localFilePath);
            var addAttachmentResult =
                 await WebServiceHelper.Execute<RequestResult>("WMS.POSITION.ADDATTACHMENT", new { Item = item, Table = table, KeyValue = keyValue, FileName = fileName, FilePath = uploadedFilePath, Type = type });

            return addAttachmentResult;
        }
    }
}
