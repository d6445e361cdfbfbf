// Stand-in for the Windows Runtime (not the real one): "Files/<path>" resources are files under the install folder.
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

        // Keys are "Files/" + a path relative to the install folder, with '\' or '/'.
        public NamedResource this[string key]
        {
            get
            {
                key = key.Replace('\\', '/');
                var path = Path.Combine(Package.Current.InstalledLocation.Path, key.StartsWith(FilesPrefix) ? key.Substring(FilesPrefix.Length) : key);
                if (!key.StartsWith(FilesPrefix) || !File.Exists(path))
                {
                    throw new KeyNotFoundException("Resource not found: " + key);
                }
                return new NamedResource(path);
            }
        }

        public ResourceCandidate GetValue(string resource) => this[resource].Resolve();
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
        internal ResourceCandidate(string path)
        {
            ValueAsString = path;
        }

        public string ValueAsString { get; }

        public IAsyncOperation<StorageFile> GetValueAsFileAsync() => StorageFile.GetFileFromPathAsync(ValueAsString);
    }
}
