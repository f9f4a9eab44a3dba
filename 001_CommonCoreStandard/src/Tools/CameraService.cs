using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Common.CoreStandard.Helpers;
using MimeTypes;
using Plugin.FilePicker;
using Plugin.Media.Abstractions;
using Plugin.Permissions.Abstractions;

namespace Common.CoreStandard.Tools
{
    /// <summary>
    /// Photos and videos from the device: the file the user picks or shoots is stored in the app's
    /// Pictures or Movies folder. Null when the user cancels or refuses storage access.
    /// </summary>
    public static class CameraService
    {
        private static readonly string[] _photoTypes = { ".jpg", ".jpeg", ".png", ".gif", ".bmp", ".webp", ".heic" };
        private static readonly string[] _videoTypes = { ".mp4", ".3gp", ".mov", ".avi", ".mkv", ".webm" };

        public static Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null)
        {
            return getMedia(_photoTypes, "Pictures", null);
        }

        public static Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options = null)
        {
            return getMedia(_photoTypes, "Pictures", "IMG_");
        }

        public static Task<MediaFile> PickVideoAsync()
        {
            return getMedia(_videoTypes, "Movies", null);
        }

        public static Task<MediaFile> TakeVideoAsync(StoreVideoOptions options = null)
        {
            return getMedia(_videoTypes, "Movies", "VID_");
        }

        /// <summary>
        /// A shot file is named like a camera names it (prefix and time); a picked one keeps its name.
        /// </summary>
        private static async Task<MediaFile> getMedia(string[] extensions, string folderName, string shotPrefix)
        {
            if (!await PermissionsHelper.CheckAndSetPermission(Permission.Storage))
            {
                return null;
            }

            var file = await CrossFilePicker.Current.PickFile(extensions.Select(MimeTypeMap.GetMimeType).ToArray());
            if (file == null)
            {
                return null;
            }

            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), folderName);
            Directory.CreateDirectory(folder);
            var name = shotPrefix == null ? file.FileName : shotPrefix + DateTime.Now.ToString("yyyyMMdd_HHmmss") + Path.GetExtension(file.FileName);
            var path = Path.Combine(folder, name);
            for (var i = 1; File.Exists(path); i++)
            {
                path = Path.Combine(folder, Path.GetFileNameWithoutExtension(name) + "_" + i + Path.GetExtension(name));
            }

            File.WriteAllBytes(path, file.DataArray);
            return new MediaFile(path);
        }
    }
}
