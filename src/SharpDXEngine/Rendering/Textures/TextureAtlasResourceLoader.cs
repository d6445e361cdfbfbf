/*
 * Loads "TextureAtlas" resources by deserializing a binary PackedTextureAtlasData and wrapping it
 * in a TextureAtlasResourcePackage. The file overload opens the stream asynchronously and awaits
 * the result before invoking the callback. The stream overload does the same work synchronously.
 * Unloading releases nothing.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Torrarex.GameEngine.Core;
using Torrarex.GameEngine.Rendering;
using Torrarex.SharpDXEngine.Rendering.Core;
using Torrarex.Win10.Core.Resources;
using Torrarex.Win10.Core.Storage.Obsolete;

namespace Torrarex.SharpDXEngine.Rendering.Textures
{
    public class TextureAtlasResourceLoader : ResourceLoader<TextureAtlasResourcePackage>
    {
        public override string TypeName { get { return "TextureAtlas"; } }

        public TextureAtlasResourceLoader() : base(FileManager.Current, EngineManagers.Resources) { }

        /// <summary>
        /// The callback is optional, and it receives the package only after the awaited load
        /// completes.
        /// </summary>
        protected override async void LoadResource(string resourceFile, string id, string extension, object options, FileSource fileSource, Action<string,object> callback)
        {
            var resourceContent = await LoadResourceAsync(resourceFile, id, extension, options, fileSource);

            if (callback != null)
                callback(id, resourceContent);
        }

        protected async Task<TextureAtlasResourcePackage> LoadResourceAsync(string resourceFile, string id, string extension, object options, FileSource fileSource)
        {
            var packedTextureAtlasData = new PackedTextureAtlasData();
            
            // The file stream is closed as soon as deserialization ends, before the package is
            // built.
            using (var stream = await FileManager.OpenStreamAsync(resourceFile, fileSource, OpenMode.Read))
                packedTextureAtlasData.DeserializeBinary(stream);

            return new TextureAtlasResourcePackage(packedTextureAtlasData);
        }

        protected override void LoadResource(Stream stream, string id, string extension, object options, Action<string, object> callback)
        {
            var packedTextureAtlasData = new PackedTextureAtlasData();
            packedTextureAtlasData.DeserializeBinary(stream);

            var resource = new TextureAtlasResourcePackage(packedTextureAtlasData);
            if (callback != null)
                callback(id, resource);
        }

        /// <summary>
        /// An atlas package holds only deserialized data here, so there is nothing for the loader
        /// to release.
        /// </summary>
        protected override void UnloadResource(TextureAtlasResourcePackage resource) { }
    }
}
