// Stand-in for Plugin.CustomFilePicker and Plugin.FilePicker: the user picks the file PickedPath (default: $PICKED_FILE) names, or cancels.
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MimeTypes;

namespace Plugin.CustomFilePicker.Abstractions
{
    public class FileData
    {
        public string FileName { get; set; }
        public byte[] DataArray { get; set; }
    }
}

namespace Plugin.CustomFilePicker
{
    using Plugin.CustomFilePicker.Abstractions;

    public class CrossFilePicker
    {
        public static CrossFilePicker Current { get; } = new CrossFilePicker();

        public static string PickedPath { get; set; } = Environment.GetEnvironmentVariable("PICKED_FILE");

        public Task<FileData> PickFile()
        {
            var path = AppData.Picked(PickedPath);
            return Task.FromResult(path == null ? null : new FileData { FileName = Path.GetFileName(path), DataArray = File.ReadAllBytes(path) });
        }

        public void OpenFile(FileData file)
        {
            var path = AppData.PathOf(Path.Combine("Opened", file.FileName));
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, file.DataArray);
            AppData.Open(path);
        }

        public void OpenFile(string file) => AppData.Open(file);
    }
}

namespace Plugin.FilePicker.Abstractions
{
    /// <summary>
    /// Holds only the name and bytes here, whereas Plugin.FilePicker's FileData also gives the
    /// picked file's path and a stream of it.
    /// </summary>
    public class FileData
    {
        public string FileName { get; set; }
        public byte[] DataArray { get; set; }
    }
}

namespace Plugin.FilePicker
{
    using Plugin.FilePicker.Abstractions;

    public class CrossFilePicker
    {
        public static CrossFilePicker Current { get; } = new CrossFilePicker();

        public static string PickedPath { get; set; } = Environment.GetEnvironmentVariable("PICKED_FILE");

        // allowedTypes are MIME types; a file of another type cannot be picked.
        public Task<FileData> PickFile(string[] allowedTypes = null)
        {
            var path = AppData.Picked(PickedPath);
            if (path != null && allowedTypes != null && !allowedTypes.Contains("*/*") && !allowedTypes.Contains(MimeTypeMap.GetMimeType(Path.GetExtension(path))))
                path = null;
            return Task.FromResult(path == null ? null : new FileData { FileName = Path.GetFileName(path), DataArray = File.ReadAllBytes(path) });
        }

        public void OpenFile(string file) => AppData.Open(file);
    }
}
