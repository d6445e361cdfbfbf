// Stand-in for the Windows Runtime (not the real one): "Files/<path>" resources are files under the install folder,
// which is the program's base directory.
using System;
using System.Collections.Generic;
using System.IO;
using Windows.Foundation;
using Windows.Storage;

namespace Windows.ApplicationModel.Resources.Core
{
    public sealed class ResourceManager
    {
        public static ResourceManager Current { get; } = new ResourceManager();

        public ResourceMap MainResourceMap { get; } = new ResourceMap();
    }

    public sealed class ResourceMap
    {
        private const string FilesPrefix = "Files/";

        internal ResourceMap()
        {
        }

        // Keys are "Files/" + a '/'-separated path relative to the install folder.
        public NamedResource this[string key]
        {
            get
            {
                var path = Path.Combine(AppContext.BaseDirectory, key.StartsWith(FilesPrefix) ? key.Substring(FilesPrefix.Length) : key);
                if (!key.StartsWith(FilesPrefix) || !File.Exists(path))
                {
                    throw new KeyNotFoundException("Resource not found: " + key);
                }
                return new NamedResource(path);
            }
        }
    }

    public sealed class NamedResource
    {
        private readonly string _path;

        internal NamedResource(string path)
        {
            _path = path;
        }

        public ResourceCandidate Resolve() => new ResourceCandidate(_path);
    }

    public sealed class ResourceCandidate
    {
        private readonly string _path;

        internal ResourceCandidate(string path)
        {
            _path = path;
        }

        public IAsyncOperation<StorageFile> GetValueAsFileAsync() => new AsyncTask<StorageFile>(() => new StorageFile(_path));
    }
}
