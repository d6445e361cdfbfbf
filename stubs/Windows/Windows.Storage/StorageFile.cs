// Stand-in for the Windows Runtime (not the real one): Windows.Storage files are real files on disk.
using System.IO;
using Windows.Foundation;
using Windows.Storage.Streams;
using IOPath = System.IO.Path;

namespace Windows.Storage
{
    public enum FileAccessMode
    {
        Read = 0,
        ReadWrite = 1,
    }

    public sealed class StorageFile
    {
        internal StorageFile(string path)
        {
            Path = path;
        }

        public string Path { get; }
        public string Name => IOPath.GetFileName(Path);
        public string FileType => IOPath.GetExtension(Path);

        public static IAsyncOperation<StorageFile> GetFileFromPathAsync(string path) => AsyncTask.Of(() =>
        {
            path = path.Replace('\\', '/');
            if (!File.Exists(path))
            {
                throw new FileNotFoundException("File not found: " + path, path);
            }
            return new StorageFile(path);
        });

        public IAsyncOperation<IInputStream> OpenSequentialReadAsync() =>
            AsyncTask.Of<IInputStream>(() => new ManagedRandomAccessStream(File.OpenRead(Path), ContentType));

        public IAsyncOperation<IRandomAccessStreamWithContentType> OpenReadAsync() =>
            AsyncTask.Of<IRandomAccessStreamWithContentType>(() => new ManagedRandomAccessStream(File.OpenRead(Path), ContentType));

        public IAsyncOperation<IRandomAccessStream> OpenAsync(FileAccessMode accessMode) => AsyncTask.Of<IRandomAccessStream>(() =>
        {
            var access = accessMode == FileAccessMode.Read ? FileAccess.Read : FileAccess.ReadWrite;
            return new ManagedRandomAccessStream(new FileStream(Path, FileMode.Open, access, FileShare.ReadWrite), ContentType);
        });

        private string ContentType
        {
            get
            {
                switch (FileType.ToLowerInvariant())
                {
                    case ".png": return "image/png";
                    case ".jpg":
                    case ".jpeg": return "image/jpeg";
                    case ".bmp": return "image/bmp";
                    case ".wav": return "audio/wav";
                    case ".mp3": return "audio/mpeg";
                    default: return "application/octet-stream";
                }
            }
        }
    }
}
