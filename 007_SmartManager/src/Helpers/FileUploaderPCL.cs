using System;
using System.IO;
using System.Threading.Tasks;
using Common.CoreStandard;
using Common.CoreStandard.Helpers;

namespace SmartManager.Helpers
{
    /// <summary>
    /// Uploads file contents to the server's temporary storage under the given file name.
    /// </summary>
    public static class FileUploaderPCL
    {
        /// <summary>
        /// Returns the name the server stored the file under, or null.
        /// </summary>
        public static async Task<string> UploadFile(string fileName, byte[] fileData)
        {
            if (fileData == null)
            {
                return null;
            }

            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            var path = await FileHelper.Create(fileName, fileData, folder);
            try
            {
                return await WebServiceHelper.SendFile(path);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
