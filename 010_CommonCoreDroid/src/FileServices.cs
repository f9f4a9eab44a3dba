/*
 * Android versions of the shared file services, registered with the Forms DependencyService. They
 * provide a data folder (the Personal special folder) with a "cache" folder inside, upload through
 * WebServiceHelper.SendFile, open files with the Xamarin.Essentials launcher, delete files and
 * hold one SQLite connection. The database file local.db3 sits in the same data folder, because
 * SqLiteProvider builds its path through a new FileSystemHelper.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Common.CoreDroid;
using Common.CoreStandard;
using Common.CoreStandard.Helpers;
using Common.CoreStandard.Model;
using Common.CoreStandard.Properties;
using SQLite;
using Xamarin.Essentials;
using Xamarin.Forms;

[assembly: Dependency(typeof(FileSystemHelper))]
[assembly: Dependency(typeof(FileUploader))]
[assembly: Dependency(typeof(FileOpener))]
[assembly: Dependency(typeof(FileDeleter))]
[assembly: Dependency(typeof(SqLiteProvider))]
namespace Common.CoreDroid
{
    /// <summary>
    /// The app's data folder and, inside it, the cache for downloaded and temporary files.
    /// </summary>
    public class FileSystemHelper : IFileSystemHelper
    {
        public Task<string> GetTempFolderPath()
        {
            // CreateDirectory returns an existing folder unchanged, so each call makes sure the
            // cache exists before its path is handed out. The work is synchronous and is only
            // wrapped in a finished task.
            return Task.FromResult(Directory.CreateDirectory(Path.Combine(GetDocumentsFolderPath(), "cache")).FullName);
        }

        public string GetDocumentsFolderPath()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.Create);
        }
    }

    public class FileUploader : IFileUploader
    {
        public Task<string> UploadFile(string localPath)
        {
            return WebServiceHelper.SendFile(localPath);
        }
    }

    /// <summary>
    /// Hands the file to the phone's viewer.
    /// </summary>
    public class FileOpener : IFileOpener
    {
        public RequestResult FileOpen(string path)
        {
            if (!File.Exists(path))
                return new RequestResult { ErrorMessage = Resources.CannotOpenAttachment };
            // The launch is started but not awaited, so Success only means that the file existed.
            Launcher.OpenAsync(new OpenFileRequest { File = new ReadOnlyFile(path) });
            return new RequestResult { Success = true };
        }
    }

    public class FileDeleter : IFileDeleter
    {
        public void DeleteFile(string path)
        {
            File.Delete(path);
        }
    }

    /// <summary>
    /// One connection to the app's local database file in its data folder.
    /// </summary>
    public class SqLiteProvider : ISqLite
    {
        /// <summary>
        /// Lazy in its default thread-safe mode opens the connection once, on the first read of
        /// Connection, and every later read gets that same object.
        /// </summary>
        readonly Lazy<SQLiteConnection> _connection = new Lazy<SQLiteConnection>(() =>
            new SQLiteConnection(Path.Combine(new FileSystemHelper().GetDocumentsFolderPath(), "local.db3")));

        public SQLiteConnection Connection => _connection.Value;
    }
}
