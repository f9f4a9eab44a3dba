// Stand-in for Xamarin.Essentials Permissions and FilePicker: every permission is granted; the picked file is the one a static or ESSENTIALS_PICK_FILE names.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum PermissionStatus { Denied, Granted }

    public static class Permissions
    {
        public abstract class BasePermission { }
        public class LocationWhenInUse : BasePermission { }
        public class LocationAlways : BasePermission { }

        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new() => Task.FromResult(PermissionStatus.Granted);

        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new() => Task.FromResult(PermissionStatus.Granted);
    }

    public static class FilePicker
    {
        /// <summary>The file the user picks; when null, the ESSENTIALS_PICK_FILE environment variable names it. No such file: the pick is cancelled.</summary>
        public static string PickedFilePath { get; set; }

        public static Task<FileResult> PickAsync()
        {
            var path = PickedFilePath ?? Environment.GetEnvironmentVariable("ESSENTIALS_PICK_FILE");
            return Task.FromResult(File.Exists(path) ? new FileResult(path) : null);
        }
    }

    public class FileResult
    {
        readonly string _path;
        public FileResult(string fullPath) => _path = fullPath;
        public string FileName => Path.GetFileName(_path);
        public Task<Stream> OpenReadAsync() => Task.FromResult<Stream>(File.OpenRead(_path));
    }
}
