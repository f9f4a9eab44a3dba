using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Common.CoreStandard.Properties;

namespace Common.CoreStandard.Helpers
{
    public static class FileDownloader
    {
        private static readonly HttpClient _httpClient = new HttpClient();

        /// <summary>
        /// Downloads url into folder/fileName and returns the local path, or null when there is no
        /// url or the download fails (shown as a toast when showError is set). Without overwrite an
        /// existing file keeps its name and the download gets a numbered one.
        /// </summary>
        public static async Task<string> DownloadFile(string folder, string fileName, string url, bool showError = true,
            bool overwrite = true, CancellationToken? cancellationToken = null, bool writeLog = true)
        {
            if (string.IsNullOrEmpty(url) || string.IsNullOrEmpty(fileName))
            {
                return null;
            }

            try
            {
                Directory.CreateDirectory(folder);
                var path = Path.Combine(folder, fileName);
                for (var i = 1; !overwrite && File.Exists(path); i++)
                {
                    path = Path.Combine(folder, Path.GetFileNameWithoutExtension(fileName) + " (" + i + ")" + Path.GetExtension(fileName));
                }

                using (var response = await _httpClient.GetAsync(url, cancellationToken ?? CancellationToken.None).ConfigureAwait(false))
                {
                    response.EnsureSuccessStatusCode();
                    var bytes = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                    File.WriteAllBytes(path, bytes);
                }

                if (writeLog)
                {
                    LogHelper.WriteToLog("DownloadFile", url, path);
                }

                return path;
            }
            catch (Exception exception)
            {
                if (writeLog)
                {
                    LogHelper.WriteToLog("DownloadFile", url, exception.Message);
                }
                if (showError)
                {
                    UserDialogs.Instance.Toast(Resources.CannotDownloadFile);
                }

                return null;
            }
        }
    }
}
