// Stand-in for Plugin.Media: the phone's camera and gallery (devices). Both give the file that PICKED_FILE names (Plugin.FilePicker's PickedPath), or cancel when it
// names none; the file is stored as the camera stores a shot (IMG_/VID_ and the time) or a picked file (its own name) in Pictures or Movies of the data folder.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media
{
    public class CrossMedia
    {
        public static CrossMedia Current { get; } = new CrossMedia();

        public bool IsCameraAvailable => true;

        public Task<bool> Initialize() => Task.FromResult(true);

        public Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null) => Store("Pictures", null);
        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options) => Store("Pictures", "IMG_");
        public Task<MediaFile> PickVideoAsync() => Store("Movies", null);
        public Task<MediaFile> TakeVideoAsync(StoreVideoOptions options) => Store("Movies", "VID_");

        static Task<MediaFile> Store(string folderName, string shotPrefix)
        {
            var picked = AppData.Picked(FilePicker.CrossFilePicker.PickedPath);
            if (picked == null)
                return Task.FromResult<MediaFile>(null);
            var folder = AppData.PathOf(folderName);
            Directory.CreateDirectory(folder);
            var name = shotPrefix == null ? Path.GetFileName(picked) : shotPrefix + DateTime.Now.ToString("yyyyMMdd_HHmmss") + Path.GetExtension(picked);
            var path = Path.Combine(folder, name);
            for (var i = 1; File.Exists(path); i++)
                path = Path.Combine(folder, Path.GetFileNameWithoutExtension(name) + "_" + i + Path.GetExtension(name));
            File.Copy(picked, path);
            return Task.FromResult(new MediaFile(path));
        }
    }
}

namespace Plugin.Media.Abstractions
{
    public enum PhotoSize { Small, Medium, Large, Full }

    public enum CameraDevice { Rear, Front }

    public class PickMediaOptions
    {
        public PhotoSize PhotoSize { get; set; }
        public int CompressionQuality { get; set; } = 100;
    }

    public class StoreCameraMediaOptions : PickMediaOptions
    {
        public bool AllowCropping { get; set; }
        public CameraDevice DefaultCamera { get; set; }
    }

    public class StoreVideoOptions : StoreCameraMediaOptions { }

    public class MediaFile
    {
        internal MediaFile(string path) => Path = path;
        public string Path { get; }
    }
}
