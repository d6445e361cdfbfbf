using System;
using System.Collections.Generic;
using Torrarex.Win10.Core.Resources;
using Torrarex.Win10.Core.Storage.Obsolete;

namespace Torrarex.GameEngine.Resources
{
    /// <summary>
    /// Maps a pack's resource type (e.g. "VERTEXSHADER") to a loader type and loading options; returns false when it does not know the type.
    /// </summary>
    public delegate bool ResourcePackHandler(string resourceType, ref object loadingOptions, ref Type loaderType);

    /// <summary>
    /// A list of typed resources loaded together through the backend's handlers and the resource manager.
    /// </summary>
    public class ResourcePack
    {
        private readonly ResourceRegistry _resources;
        private readonly List<ResourcePackHandler> _handlers = new List<ResourcePackHandler>();
        private readonly List<KeyValuePair<string, string>> _entries = new List<KeyValuePair<string, string>>();

        public ResourcePack(ResourceRegistry resources)
        {
            _resources = resources;
        }

        public void AddResourceHandler(ResourcePackHandler handler)
        {
            _handlers.Add(handler);
        }

        /// <summary>
        /// Adds an entry; the resource id is its path.
        /// </summary>
        public void AddResource(string resourceType, string path)
        {
            _entries.Add(new KeyValuePair<string, string>(resourceType.ToUpperInvariant(), path));
        }

        /// <summary>
        /// Loads every entry with the loader its handler names and calls back (id, handle) for each.
        /// </summary>
        public void Load(FileSource source, Action<string, ResourceHandle> callback)
        {
            foreach (var entry in _entries)
            {
                object options = null;
                Type loaderType = null;
                if (!_handlers.Exists(handler => handler(entry.Key, ref options, ref loaderType)))
                {
                    throw new NotSupportedException("No resource pack handler knows the resource type " + entry.Key + ".");
                }

                _resources.CreateResourceWithOptions(entry.Value, entry.Value, loaderType, options, source, callback);
            }
        }
    }
}
