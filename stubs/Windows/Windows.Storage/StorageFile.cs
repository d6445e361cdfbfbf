// Stand-in for the Windows Runtime (not the real one): Windows.Storage files are real files on disk.
using System.IO;
using Windows.Foundation;
using Windows.Storage.Streams;

namespace Windows.Storage
{
    public sealed class StorageFile
    {
        private readonly string _path;

        internal StorageFile(string path)
        {
            _path = path;
        }

        public IAsyncOperation<IInputStream> OpenSequentialReadAsync() => new AsyncTask<IInputStream>(() => new InputStream(File.OpenRead(_path)));
    }
}
