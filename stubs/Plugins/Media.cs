// Stand-in for Plugin.Media: the options and the media file that the app's own camera service deals in.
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
        public MediaFile(string path) => Path = path;
        public string Path { get; }
    }
}
