/*
 * Lets the user attach a photo, video or any file. The page overload shows an action sheet and
 * passes the chosen label to the string overload, which maps it to a CameraService gallery pick or
 * camera capture. PickFileAsync first makes sure storage permission is granted and then opens the
 * cross-platform file picker. Cancelling, or choosing an action that matches none of the labels,
 * yields null.
 */
using Common.CoreStandard.Helpers;
using Common.CoreStandard.Tools;
using Plugin.CustomFilePicker;
using Plugin.CustomFilePicker.Abstractions;
using Plugin.Media.Abstractions;
using Plugin.Permissions.Abstractions;
using SmartManager.Properties;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace SmartManager.Helpers
{
    public class AttachmentHelper
    {
        public static async Task<MediaFile> PickMediaFileAsync(Page page)
        {
            var action = await page.DisplayActionSheet(Resources.AttachMediaFile, Resources.Cancel, null, Resources.TakePhoto, Resources.TakeVideo, Resources.PickPhoto, Resources.PickVideo);
            
            var file = await PickMediaFileAsync(action);
            return file;
        }

        /// <summary>
        /// The action is compared with the localized Resources labels, so it must equal one of them
        /// exactly. Any other value, including the Cancel label or null, leaves file null.
        /// </summary>
        public static async Task<MediaFile> PickMediaFileAsync(string action)
        {
            // Photos are requested at large size with 90 percent compression quality. Videos use
            // the plugin's default options.
            var quality = PhotoSize.Large;
            var compression = 90;

            MediaFile file = null;

            if (action == Resources.PickPhoto)
            {
                file = await CameraService.PickPhotoAsync(new Plugin.Media.Abstractions.PickMediaOptions()
                {
                    PhotoSize = quality,
                    CompressionQuality = compression
                });
            }
            else if (action == Resources.TakePhoto)
            {
                file = await CameraService.TakePhotoAsync(new Plugin.Media.Abstractions.StoreCameraMediaOptions()
                {
                    AllowCropping = true,
                    DefaultCamera = CameraDevice.Rear,
                    PhotoSize = quality,
                    CompressionQuality = compression
                });
            }
            else if (action == Resources.PickVideo)
            {
                file = await CameraService.PickVideoAsync();
            }
            else if (action == Resources.TakeVideo)
            {
                file = await CameraService.TakeVideoAsync(new Plugin.Media.Abstractions.StoreVideoOptions());
            }

            return file;
        }

        public static async Task<FileData> PickFileAsync()
        {
            // If storage permission is not granted, no picker is shown.
            var permission = await PermissionsHelper.CheckAndSetPermission(Permission.Storage);
                        
            if (!permission)
            {
                return null;
            }

            var fileData = await CrossFilePicker.Current.PickFile();

            // A result without a file name counts as no selection.
            return string.IsNullOrEmpty(fileData?.FileName) ? null : fileData;
        }
    }
}
