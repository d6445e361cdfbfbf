using System;
using System.IO;
using System.Threading.Tasks;

namespace Torrarex.Win10.Core.Storage.Obsolete
{
    /// <summary>
    /// Where a file lives. The package folders are the install folder (AppContext.BaseDirectory);
    /// Document and Download are its "Documents" subfolder.
    /// </summary>
    public enum FileSource
    {
        Installation,
        Assets,
        Asset = Assets,
        AssetPipelineStorageFile,
        Auto,
        Any = Auto,
        Document,
        Download
    }

    public enum OpenMode
    {
        Read
    }

    /// <summary>
    /// Opens files of the app by FileSource, with '\' or '/' separators.
    /// </summary>
    public class FileManager
    {
        public static FileManager Current { get; } = new FileManager();

        public void OpenStream(string file, FileSource source, OpenMode mode, Action<string, Stream> callback)
        {
            var stream = Open(file, source);
            callback(file, stream);
        }

        public Task<Stream> OpenStreamAsync(string file, FileSource source, OpenMode mode)
        {
            return Task.FromResult(Open(file, source));
        }

        private static string GetFullPath(string file, FileSource source)
        {
            var folder = AppContext.BaseDirectory;
            if (source == FileSource.Document || source == FileSource.Download)
            {
                folder = Path.Combine(folder, "Documents");
            }

            return Path.Combine(folder, file.Replace('\\', '/'));
        }

        private static Stream Open(string file, FileSource source)
        {
            return File.OpenRead(GetFullPath(file, source));
        }
    }
}
