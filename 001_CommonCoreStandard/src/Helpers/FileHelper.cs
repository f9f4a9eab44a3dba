using System.IO;
using System.Threading.Tasks;

namespace Common.CoreStandard.Helpers
{
    public static class FileHelper
    {
        /// <summary>
        /// The file's contents, or null when there is no such file.
        /// </summary>
        public static Task<byte[]> GetFileData(string path)
        {
            return Task.FromResult(File.Exists(path) ? File.ReadAllBytes(path) : null);
        }

        /// <summary>
        /// Writes the bytes to folder/fileName (replacing a file of that name) and returns its path.
        /// </summary>
        public static Task<string> Create(string fileName, byte[] bytes, string folder)
        {
            Directory.CreateDirectory(folder);
            var path = Path.Combine(folder, fileName);
            File.WriteAllBytes(path, bytes ?? new byte[0]);
            return Task.FromResult(path);
        }

        public static Task<bool> IsExist(string path)
        {
            return Task.FromResult(File.Exists(path));
        }
    }
}
