/*
 * Maps resource ids to handles, and types and file extensions to loaders, all under one lock on
 * the id map. CreateResourceWithOptions registers a handle before loading, so later requests for
 * the same id only queue their callback on it. The loader's callback completes the handle, and a
 * failed load unregisters it so the id can be requested again. AddResource stores a ready object,
 * and ReleaseResource unregisters a handle and returns its object to its loader.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Torrarex.Win10.Core.Storage.Obsolete;

namespace Torrarex.Win10.Core.Resources
{
    /// <summary>
    /// The engine's resource manager (EngineManagers.Resources). Each id is loaded once by the loader chosen
    /// by type or by file extension, and cached; ids and extensions ignore case and the '\' / '/' difference.
    /// </summary>
    public class ResourceRegistry
    {
        private readonly Dictionary<Type, ResourceLoader> _loadersByType = new Dictionary<Type, ResourceLoader>();
        /// <summary>
        /// Keys are what Path.GetExtension returns, so they include the dot, as in ".png".
        /// </summary>
        private readonly Dictionary<string, ResourceLoader> _loadersByExtension = new Dictionary<string, ResourceLoader>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Keyed by Key(id) and compared ignoring case, so "Sfx\Boom.wav" and "sfx/boom.WAV" are
        /// one entry.
        /// </summary>
        private readonly Dictionary<string, ResourceHandle> _handles = new Dictionary<string, ResourceHandle>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<Guid, ResourceHandle> _handlesById = new Dictionary<Guid, ResourceHandle>();

        public void AddResourceLoader(ResourceLoader loader, params string[] extensions)
        {
            lock (_handles)
            {
                // A later loader of the same type, or for the same extension, replaces the earlier
                // one.
                _loadersByType[loader.GetType()] = loader;
                foreach (var extension in extensions)
                {
                    _loadersByExtension[extension] = loader;
                }
            }
        }

        /// <summary>
        /// Preloads a resource whose id is its path.
        /// </summary>
        public void CreateResource(string path, Type loaderType, FileSource source)
        {
            CreateResourceWithOptions(path, path, loaderType, null, source, null);
        }

        /// <summary>
        /// Loads a resource whose id is its path, with the loader registered for its extension.
        /// </summary>
        public void CreateResource(string path, FileSource source, Action<string, ResourceHandle> callback)
        {
            CreateResourceWithOptions(path, path, null, null, source, callback);
        }

        public void CreateResource(string id, string path, Type loaderType, FileSource source, Action<string, ResourceHandle> callback)
        {
            CreateResourceWithOptions(id, path, loaderType, null, source, callback);
        }

        /// <summary>
        /// Loads the resource unless the id is known, and calls back (id, handle) once it is loaded:
        /// at once when it is cached, otherwise when the loader finishes (possibly on another thread).
        /// </summary>
        public void CreateResourceWithOptions(string id, string path, Type loaderType, object options, FileSource source, Action<string, ResourceHandle> callback)
        {
            ResourceHandle handle;
            bool isNew;
            lock (_handles)
            {
                // The lookup and the registration share the lock, so two concurrent requests for a
                // new id start only one load.
                isNew = !_handles.TryGetValue(Key(id), out handle);
                if (isNew)
                {
                    // FindLoader throws before anything is registered when no loader matches.
                    var loader = FindLoader(loaderType, path);
                    handle = Register(id, new ResourceHandle(loader.GetType(), loader));
                }
            }

            if (callback != null)
            {
                // The callback is queued before Load starts, so it is not missed when the loader
                // completes synchronously; for a known id it runs at once if the resource is
                // already loaded.
                handle.WhenLoaded(() => callback(id, handle));
            }

            if (!isNew)
            {
                return;
            }

            try
            {
                // The extension given to the loader is upper-cased, as ".PNG", unlike the one used
                // to find the loader.
                handle.Loader.Load(path, id, Path.GetExtension(path.Replace('\\', '/')).ToUpperInvariant(), options, source, (loadedId, resource) =>
                {
                    if (resource == null)
                    {
                        // A failed load drops the id so that a later request retries, yet the
                        // handle still completes, so waiting callbacks run and their handle's Read
                        // returns null.
                        Unregister(id, handle);
                    }

                    handle.Complete(resource);
                });
            }
            catch
            {
                // When Load throws, the id is dropped and the exception rethrown; callbacks queued
                // on the handle stay pending.
                Unregister(id, handle);
                throw;
            }
        }

        /// <summary>
        /// Registers an object built elsewhere; it replaces a resource with the same id.
        /// </summary>
        public ResourceHandle AddResource(string id, Type loaderType, object resource)
        {
            ResourceHandle handle;
            lock (_handles)
            {
                _loadersByType.TryGetValue(loaderType, out var loader);
                // The replaced handle leaves the Guid lookup here; Register then overwrites its id
                // entry.
                if (_handles.TryGetValue(Key(id), out var old))
                {
                    _handlesById.Remove(old.Id);
                }

                // The loader is null when no loader of that type is registered.
                handle = Register(id, new ResourceHandle(loaderType, loader));
            }

            handle.Complete(resource);
            return handle;
        }

        public ResourceHandle GetResource(string id)
        {
            lock (_handles)
            {
                _handles.TryGetValue(Key(id), out var handle);
                return handle;
            }
        }

        public ResourceHandle GetResource(Guid id)
        {
            lock (_handles)
            {
                _handlesById.TryGetValue(id, out var handle);
                return handle;
            }
        }

        public bool ResourceExists(string id)
        {
            lock (_handles)
            {
                return _handles.ContainsKey(Key(id));
            }
        }

        /// <summary>
        /// Forgets the resource and unloads it through its loader.
        /// </summary>
        public void ReleaseResource(string id)
        {
            ResourceHandle handle;
            lock (_handles)
            {
                if (!_handles.TryGetValue(Key(id), out handle))
                {
                    return;
                }

                Unregister(id, handle);
            }

            // The object is read before Release, which clears it.
            var resource = handle.Resource;
            handle.Release();
            // Objects added through AddResource with an unregistered loader type have no loader
            // and are not unloaded.
            if (resource != null && handle.Loader != null)
            {
                handle.Loader.Unload(resource);
            }
        }

        private ResourceLoader FindLoader(Type loaderType, string path)
        {
            ResourceLoader loader;
            if (loaderType == null)
            {
                var extension = Path.GetExtension(path.Replace('\\', '/'));
                if (!_loadersByExtension.TryGetValue(extension, out loader))
                {
                    throw new NotSupportedException("No resource loader is registered for '" + extension + "' (" + path + ").");
                }

                return loader;
            }

            if (!_loadersByType.TryGetValue(loaderType, out loader))
            {
                throw new NotSupportedException("No resource loader of type " + loaderType.Name + " is registered (" + path + ").");
            }

            return loader;
        }

        private ResourceHandle Register(string id, ResourceHandle handle)
        {
            // Callers hold the lock on _handles.
            _handles[Key(id)] = handle;
            _handlesById[handle.Id] = handle;
            return handle;
        }

        private void Unregister(string id, ResourceHandle handle)
        {
            lock (_handles)
            {
                // The id entry is removed only while it still holds this handle, so a newer handle
                // registered by AddResource under the same id is kept.
                if (_handles.TryGetValue(Key(id), out var current) && current == handle)
                {
                    _handles.Remove(Key(id));
                }

                _handlesById.Remove(handle.Id);
            }
        }

        private static string Key(string id)
        {
            // Only the separator is normalized; case is left to the map's comparer.
            return id.Replace('\\', '/');
        }
    }
}
