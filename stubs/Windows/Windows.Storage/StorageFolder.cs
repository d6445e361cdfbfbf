// Stand-in for the Windows Runtime (not the real one): Windows.Storage folders are real directories on disk.
using System.IO;
using Windows.Foundation;
using IOPath = System.IO.Path;

namespace Windows.Storage
{
    public enum CreationCollisionOption
    {
        GenerateUniqueName = 0,
        ReplaceExisting = 1,
        FailIfExists = 2,
        OpenIfExists = 3,
    }

    public sealed class StorageFolder
    {
        internal StorageFolder(string path)
        {
            Path = path.TrimEnd('/', '\\');
        }

        public string Path { get; }
        public string Name => IOPath.GetFileName(Path);

        // Names may be relative paths with '\' or '/'.
        public IAsyncOperation<StorageFile> GetFileAsync(string name) => StorageFile.GetFileFromPathAsync(Combine(name));

        public IAsyncOperation<StorageFolder> GetFolderAsync(string name) => AsyncTask.Of(() =>
        {
            var path = Combine(name);
            if (!Directory.Exists(path))
            {
                throw new DirectoryNotFoundException("Folder not found: " + path);
            }
            return new StorageFolder(path);
        });

        public IAsyncOperation<StorageFile> CreateFileAsync(string desiredName) => CreateFileAsync(desiredName, CreationCollisionOption.FailIfExists);

        public IAsyncOperation<StorageFile> CreateFileAsync(string desiredName, CreationCollisionOption options) => AsyncTask.Of(() =>
        {
            var path = Combine(desiredName);
            if (File.Exists(path))
            {
                switch (options)
                {
                    case CreationCollisionOption.FailIfExists:
                        throw new IOException("File already exists: " + path);
                    case CreationCollisionOption.OpenIfExists:
                        return new StorageFile(path);
                    case CreationCollisionOption.GenerateUniqueName:
                        var stem = IOPath.Combine(IOPath.GetDirectoryName(path), IOPath.GetFileNameWithoutExtension(path));
                        var n = 2;
                        while (File.Exists(path))
                        {
                            path = stem + " (" + n++ + ")" + IOPath.GetExtension(desiredName);
                        }
                        break;
                }
            }
            File.Create(path).Dispose();
            return new StorageFile(path);
        });

        private string Combine(string name) => IOPath.Combine(Path, name.Replace('\\', '/'));
    }
}
