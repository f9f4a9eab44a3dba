// Stand-in for Plugin.NetStandardStorage: files and folders over System.IO.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Plugin.NetStandardStorage.Abstractions.Interfaces;

namespace Plugin.NetStandardStorage.Abstractions.Interfaces
{
    public interface IFile
    {
        string Name { get; }
        Stream Open(FileAccess fileAccess);
    }

    public interface IFolder
    {
        IEnumerable<IFile> GetFiles();
    }
}

namespace Plugin.NetStandardStorage.Implementations
{
    public class FileSystem
    {
        public IFile GetFileFromPath(string path) => File.Exists(path) ? new StorageFile(path) : null;

        public IFolder GetFolderFromPath(string path) => Directory.Exists(path) ? new StorageFolder(path) : null;

        class StorageFile : IFile
        {
            readonly string _path;
            public StorageFile(string path) => _path = path;
            public string Name => Path.GetFileName(_path);
            public Stream Open(FileAccess fileAccess) => File.Open(_path, FileMode.Open, fileAccess);
        }

        class StorageFolder : IFolder
        {
            readonly string _path;
            public StorageFolder(string path) => _path = path;
            public IEnumerable<IFile> GetFiles() => Directory.GetFiles(_path).Select(path => (IFile)new StorageFile(path)).ToList();
        }
    }
}
