/*
 * Reads a font file fully into memory and wraps the bytes in a FontResourcePackage built on the
 * device manager's DirectWrite factory, then hands it to the callback under the given id. The path
 * overload opens the stream through the file manager and forwards it to the stream overload.
 * Unloading disposes the package.
 */
using System;
using System.IO;
using Torrarex.GameEngine.Core;
using Torrarex.SharpDXEngine.Rendering.Core;
using Torrarex.Win10.Core.Resources;
using Torrarex.Win10.Core.Storage.Obsolete;

namespace Torrarex.SharpDXEngine.Rendering.Text.Fonts
{
    /// <summary>
    /// Loads .ttf and .otf files as DirectWrite custom font collections (FontResourcePackage).
    /// </summary>
    public class FontResourceLoader : ResourceLoader<FontResourcePackage>
    {
        private readonly RenderDeviceManager _devices;

        public override string TypeName { get { return "Font"; } }

        public FontResourceLoader(RenderDeviceManager devices) : base(FileManager.Current, EngineManagers.Resources)
        {
            _devices = devices;
        }

        /// <summary>
        /// Loading finishes inside the OpenStream callback, so the resource callback runs whenever
        /// that callback does.
        /// </summary>
        protected override void LoadResource(string resourceFile, string id, string extension, object options, FileSource fileSource, Action<string, object> callback)
        {
            FileManager.OpenStream(resourceFile, fileSource, OpenMode.Read, (fn, stream) =>
            {
                LoadResource(stream, id, extension, options, callback);
            });
        }

        protected override void LoadResource(Stream stream, string id, string extension, object options, Action<string, object> callback)
        {
            byte[] fontData;
            using (var memory = new MemoryStream())
            {
                // The loader disposes the passed stream once it is copied. With a null callback,
                // the package is built but handed to nobody.
                stream.CopyTo(memory);
                stream.Dispose();
                fontData = memory.ToArray();
            }

            var resource = new FontResourcePackage(_devices.FactoryDirectWrite, fontData);
            if (callback != null)
            {
                callback(id, resource);
            }
        }

        protected override void UnloadResource(FontResourcePackage resource)
        {
            resource.Dispose();
        }
    }
}
