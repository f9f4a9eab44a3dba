/*
 * Opens and uploads attachments. To open one, the file is downloaded into the device temp folder
 * behind a loading indicator. It is then handed to a PDF page, the platform file picker or an
 * IFileOpener service, depending on platform and file type. Uploads first send the local file
 * through IFileUploader, then pass the upload result to a web-service command that either records
 * the attachment or runs OCR text recognition.
 */
using Acr.UserDialogs;
using Common.CoreStandard.Model;
using Common.CoreStandard.Repository;
using Common.CoreStandard.Tools;
using Common.CoreStandard.View;
using Plugin.CustomFilePicker;
using Plugin.CustomFilePicker.Abstractions;
using Plugin.NetStandardStorage;
using Plugin.NetStandardStorage.Abstractions.Interfaces;
using Plugin.NetStandardStorage.Implementations;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Application = Xamarin.Forms.Application;

namespace Common.CoreStandard.Helpers
{
    public static class AttachmentHelper
    {
        //----------------------------------------------------------------------------------------------------
        public static async Task Open(string table, string keyValue, int ndor)
        {
            var folder = await DependencyService.Get<IFileSystemHelper>().GetTempFolderPath();
            // The loaded record supplies the file name, which serves both as the local file name
            // and, through GetFileUrl, as the download source.
            var tempFile = await AttachmentRepository.LoadTempFile(table, keyValue, ndor).ExecuteWithLoading(Properties.Resources.Loading);
            var filePath = await FileDownloader.DownloadFile(folder, tempFile.FileName, tempFile.FileName.GetFileUrl())
                .ExecuteWithLoading(Properties.Resources.Loading);

            var fss = new FileSystem();
            var systemFile = fss.GetFileFromPath(filePath);
            byte[] fileBytes = null;
            // The whole file is read into memory because the file picker's FileData takes a byte
            // array rather than a path.
            using (var stream = systemFile.Open(System.IO.FileAccess.Read))
            {
                using (var ms = new System.IO.MemoryStream())
                {
                    stream.CopyTo(ms);
                    fileBytes = ms.ToArray();
                }
            }

            if (fileBytes == null)        
            {                
                return;
            }
        
            var fileData = new FileData()
            {
                DataArray = fileBytes,
                FileName = tempFile.FileName
            };

            // Any failure in the picker becomes a toast, so the caller is not handed an exception
            // for a file that cannot be opened.
            try
            {
                CrossFilePicker.Current.OpenFile(fileData);
            }
            catch                
            {
                UserDialogs.Instance.Toast(Properties.Resources.CannotOpenAttachment);                               
            }       
        }
        //----------------------------------------------------------------------------------------------------
        public static async void Open(AttachmentTempFile tempFile)       
        {
            var folder = await DependencyService.Get<IFileSystemHelper>().GetTempFolderPath();
            var filePath = await FileDownloader.DownloadFile(folder, tempFile.FileName, tempFile.FileName.GetFileUrl()).ExecuteWithLoading(Properties.Resources.Loading);

            // Android opens files through IFileOpener by path, while other platforms read the
            // bytes and go through the PDF page or the file picker.
            if (Device.RuntimePlatform != Device.Android)
            {
                var fss = new FileSystem();
                var systemFile = fss.GetFileFromPath(filePath);
                byte[] fileBytes = null;
                using (var stream = systemFile.Open(System.IO.FileAccess.Read))
                {
                    using (var ms = new System.IO.MemoryStream())
                    {
                        stream.CopyTo(ms);
                        fileBytes = ms.ToArray();
                    }
                }

                if (fileBytes == null)
                {
                    return;
                }

                try
                {
                    // PDFs are shown in the app's own PdfViewerPage, which is published on the
                    // messaging center as "OpenPdfFile" for a subscriber to display, instead of
                    // going through the picker.
                    if (tempFile.FileType.CompareEx("pdf"))
                    {
                        var page = new PdfViewerPage(tempFile.FileName, tempFile.FileName, filePath);
                        MessagingCenter.Send(page, "OpenPdfFile");
                        return;
                    }

                    var fileData = new FileData()
                    {
                        DataArray = fileBytes,
                        FileName = tempFile.FileName
                    };                    

                    CrossFilePicker.Current.OpenFile(fileData);
                }
                catch (Exception e)
                {
                    ApplicationBase.Current.ShowToast(Properties.Resources.CannotOpenAttachment + " Error:" + e.Message);
                }
            }
            else
            {
                var fileOpener = DependencyService.Get<IFileOpener>();
                
                try
                {
                    // When no IFileOpener is registered, the method returns without any message.
                    if (fileOpener == null)
                    {
                        return;
                    }

                    var requestResult = fileOpener.FileOpen(filePath);

                    // A failed request shows the opener's own error text rather than the generic
                    // cannot-open message.
                    if (!requestResult.Success)
                    {
                        UserDialogs.Instance.Toast(requestResult.ErrorMessage);
                    }
                }
                catch (Exception e)
                {
                    ApplicationBase.Current.ShowToast(Properties.Resources.CannotOpenAttachment + " Error:" + e.Message);
                }                
            }
        }
        //----------------------------------------------------------------------------------------------------
        public static async Task<bool> Upload(string table, string keyValue, string localFilePath, string type = "")
        {
            // Only the name part is sent, so for "/data/scan.jpg" the server receives "scan.jpg".
            var fileName = System.IO.Path.GetFileName(localFilePath);

            var fileUploader = DependencyService.Get<IFileUploader>();
            var resultUpload = await fileUploader.UploadFile(localFilePath);

            var execParams = new
            {
                Table = table,
                KeyValue = keyValue,
                FileName = fileName,
                UploadResult = resultUpload,
                Type = type
            };

            var result = await WebServiceHelper.ExecuteBool("ADDATTACHMENT", execParams);
            return result;
        }


        //----------------------------------------------------------------------------------------------------
        public static async Task<bool> UploadForOcrRecognizeText(string processId, string itemId, string localFilePath)
        {
            var fileName = System.IO.Path.GetFileName(localFilePath);

            var fileUploader = DependencyService.Get<IFileUploader>();
            var resultUpload = await fileUploader.UploadFile(localFilePath);

            var execParams = new
            {
                ProcessId = processId,
                ItemId = itemId,
                FileName = fileName,
                UploadResult = resultUpload
            };

            var result = await WebServiceHelper.Execute<RequestResult>("WMS.OCR.IMAGE.RECOGNIZETEXT", execParams);

            return RequestHandler.HandleRequestResult(new Tools.RequestHandling.RequestHandlingParameters
            {
                RequestResult = result
            }).HasError == false;
        }
        //----------------------------------------------------------------------------------------------------
    }
}
