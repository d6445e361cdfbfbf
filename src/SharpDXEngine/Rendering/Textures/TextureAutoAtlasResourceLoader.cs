/*
 * Loads "TextureAutoAtlas" resources. The file overload opens the stream through the
 * callback-based FileManager.OpenStream and forwards it to the stream overload. The stream
 * overload builds a package for the group derived from the id and deserializes into it. Unloading
 * releases each texture the atlas lists that is still registered.
 */
using System;
using System.IO;
using Torrarex.GameEngine.Core;
using Torrarex.SharpDXEngine.Rendering.Core;
using Torrarex.Win10.Core.Resources;
using Torrarex.Win10.Core.Storage.Obsolete;

namespace Torrarex.SharpDXEngine.Rendering.Textures
{
    public class TextureAutoAtlasResourceLoader : ResourceLoader<TextureAutoAtlasResourcePackage>
    {
        public override string TypeName { get { return "TextureAutoAtlas"; } }

        public TextureAutoAtlasResourceLoader() : base(FileManager.Current, EngineManagers.Resources) { }

        protected override void LoadResource(string resourceFile, string id, string extension, object options, FileSource fileSource, Action<string, object> callback)
        {
            FileManager.OpenStream(resourceFile, fileSource, OpenMode.Read, (fn, stream) => { LoadResource(stream, id, extension, options, callback); });
        }

        protected override void LoadResource(Stream stream, string id, string extension, object options, Action<string, object> callback)
        {
            // The group is derived from the resource id and fixed in the package before its
            // contents are read.
            var generatedResourceGroup = ResourcePath.GetGroup(id);
            var resource = new TextureAutoAtlasResourcePackage(generatedResourceGroup);
            resource.DeserializeBinary(stream);

            if (callback != null)
                callback(id, resource);
        }

        protected override void UnloadResource(TextureAutoAtlasResourcePackage resource)
        {
            // The existence check skips entries that have already been released elsewhere.
            foreach (var atlasedTexture in resource.AtlasedTextures)
            {
                if (EngineManagers.Resources.ResourceExists(atlasedTexture))
                    EngineManagers.Resources.ReleaseResource(atlasedTexture);
            }
        }
    }
}
