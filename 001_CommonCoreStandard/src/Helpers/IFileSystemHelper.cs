using System.Threading.Tasks;
using Common.CoreStandard.Model;

namespace Common.CoreStandard.Helpers
{
    // File services of the platform, resolved through DependencyService.

    public interface IFileSystemHelper
    {
        Task<string> GetTempFolderPath();
        string GetDocumentsFolderPath();
    }

    /// <summary>
    /// Uploads a local file to the server and returns the name it is stored under.
    /// </summary>
    public interface IFileUploader
    {
        Task<string> UploadFile(string localPath);
    }

    public interface IFileOpener
    {
        RequestResult FileOpen(string path);
    }

    public interface IFileDeleter
    {
        void DeleteFile(string path);
    }
}
