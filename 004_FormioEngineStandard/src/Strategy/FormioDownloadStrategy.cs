/*
 * Saves a file to the device's documents folder and reports the outcome as JSON. The URL comes
 * either from the form or from the server, which returns one for the named file. Both paths run
 * through downloadContent, which downloads the file and then posts an alert naming where it was
 * saved.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using Common.CoreStandard.Helpers;
using Common.CoreStandard.Model;
using Common.CoreStandard.Tools;

using FormioEngineStandard.Properties;
using FormioEngineStandard.Repository;

using Newtonsoft.Json;

using Acr.UserDialogs;

using Xamarin.Forms;

namespace FormioEngineStandard.Strategy
{
    internal class FormioDownloadStrategy : IFormioActionStrategy
    {
        public async Task<string> Exec(FormioActionStrategyParams formioActionStrategyParams)
        {
            var additionParams = formioActionStrategyParams.Data;
            string fileName = string.Empty;
            if (additionParams.TryGetValue("fileName", out var outFileName))
                fileName = Text.Convert(outFileName);
            // A file name is required: without one, or if it converts to an empty string, nothing
            // is downloaded and an empty string is returned.
            if (string.IsNullOrEmpty(fileName)) return string.Empty;

            string fileUrl = string.Empty;
            if (additionParams.TryGetValue("url", out var outFileUrl))
                fileUrl = Text.Convert(outFileUrl);

            // When a URL is given, the server is skipped and the reply is built in the same
            // requestResult/downloadContentParams shape the server returns.
            if (!string.IsNullOrEmpty(fileUrl))
            {
                var requestResult = await downloadContent(fileName, fileUrl);

                var jsonResult = JsonConvert.SerializeObject(
                    new Dictionary<string, object>
                    {
                        { "requestResult", requestResult },
                        {
                            "downloadContentParams", new Dictionary<string, object>
                            {
                                { "url", fileUrl }
                            }
                        }
                    });

                return jsonResult;
            }

            var propertiesParams = new Dictionary<string, object>
            {
                { "fileName", fileName },
                { "storage", additionParams.TryGetValue("storage", out var storage) ? storage : string.Empty },
                { "params", additionParams.TryGetValue("params", out var prms) ? prms : null }
            };

            // Otherwise the server supplies the URL. If its reply, its parameters or the URL is
            // missing, an empty string is returned.
            var result = await FormioRepository.DownloadContent(formioActionStrategyParams.FormCode, propertiesParams);

            fileUrl = result?.DownloadContentParams?.Url;
            if (string.IsNullOrEmpty(fileUrl)) return string.Empty;

            await downloadContent(fileName, fileUrl);

            // The server's reply is returned as serialized; the local download result is not
            // included.
            return JsonConvert.SerializeObject(result);
        }

        /// <summary>
        /// When no file path comes back, returns a new RequestResult with Success left unset. Once
        /// the alert is queued, returns it with Success set to true.
        /// </summary>
        private async Task<RequestResult> downloadContent(string fileName, string fileUrl)
        {
            var result = new RequestResult();

            var filePath = await FileDownloader.DownloadFile(DependencyService.Get<IFileSystemHelper>()
                .GetDocumentsFolderPath(), fileName, fileUrl);
            if (string.IsNullOrEmpty(filePath)) return result;

            string fileTarget;
            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    fileTarget = filePath;
                    break;
                case Device.iOS:
                    fileTarget = "Documents (iTunes)";
                    break;
                default:
                    fileTarget = filePath;
                    break;
            }
            // The alert is posted to the main thread and not awaited, so the method returns before
            // the user dismisses it. On iOS the alert names the Documents (iTunes) location
            // instead of the file path.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await UserDialogs.Instance.AlertAsync(Resources.FileSavedIn + $" {fileTarget}");
                return;
            });

            result.Success = true;
            return result;
        }
    }
}
