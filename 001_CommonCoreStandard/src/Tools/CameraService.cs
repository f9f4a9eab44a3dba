using System;
using System.Threading.Tasks;
using Plugin.Media;
using Plugin.Media.Abstractions;

namespace Common.CoreStandard.Tools
{
    /// <summary>
    /// Photos and videos from the device's camera or gallery through Plugin.Media, with the caller's options.
    /// Null when the user cancels or the device has no camera.
    /// </summary>
    public static class CameraService
    {
        public static Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null)
        {
            return getMedia(() => CrossMedia.Current.PickPhotoAsync(options));
        }

        public static Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options = null)
        {
            return getMedia(() => CrossMedia.Current.TakePhotoAsync(options ?? new StoreCameraMediaOptions()), true);
        }

        public static Task<MediaFile> PickVideoAsync()
        {
            return getMedia(() => CrossMedia.Current.PickVideoAsync());
        }

        public static Task<MediaFile> TakeVideoAsync(StoreVideoOptions options = null)
        {
            return getMedia(() => CrossMedia.Current.TakeVideoAsync(options ?? new StoreVideoOptions()), true);
        }

        private static async Task<MediaFile> getMedia(Func<Task<MediaFile>> media, bool camera = false)
        {
            await CrossMedia.Current.Initialize();
            return camera && !CrossMedia.Current.IsCameraAvailable ? null : await media();
        }
    }
}
