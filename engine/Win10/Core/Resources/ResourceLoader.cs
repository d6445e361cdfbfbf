/*
 * Defines the loaders the resource registry drives. The registry calls Load with a path, the
 * file's extension in upper case and the options, and the loader reports back through the
 * callback; Unload takes back an object for release. The generic form turns Unload into a typed
 * UnloadResource.
 */
using System;
using System.IO;
using Torrarex.Win10.Core.Storage.Obsolete;

namespace Torrarex.Win10.Core.Resources
{
    /// <summary>
    /// Loads one kind of resource for the ResourceRegistry. Loaders call back (id, resource), or (id, null) on failure.
    /// </summary>
    public abstract class ResourceLoader
    {
        protected ResourceLoader(FileManager fileManager)
        {
            FileManager = fileManager;
        }

        protected FileManager FileManager { get; }

        public abstract string TypeName { get; }

        protected abstract void LoadResource(string resourceFile, string id, string extension, object options, FileSource fileSource, Action<string, object> callback);

        protected abstract void LoadResource(Stream stream, string id, string extension, object options, Action<string, object> callback);

        internal void Load(string resourceFile, string id, string extension, object options, FileSource fileSource, Action<string, object> callback)
        {
            LoadResource(resourceFile, id, extension, options, fileSource, callback);
        }

        internal abstract void Unload(object resource);
    }

    public abstract class ResourceLoader<T> : ResourceLoader
    {
        protected ResourceLoader(FileManager fileManager, ResourceRegistry resources) : base(fileManager)
        {
        }

        protected abstract void UnloadResource(T resource);

        internal override void Unload(object resource)
        {
            // The cast throws InvalidCastException when the object is not a T.
            UnloadResource((T)resource);
        }
    }
}
