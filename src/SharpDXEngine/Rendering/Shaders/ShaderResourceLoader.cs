/*
 * Loads compiled shader bytes from files or streams into ShaderResourcePackage objects for the
 * engine's resource system. The file overload opens a stream through FileManager and passes it on
 * to the stream overload. That overload reads every byte, builds the package with the stored
 * device manager and the subclass's ShaderType, and reports it through the callback. Unloading
 * disposes the package, and the pixel and vertex subclasses differ only in TypeName and
 * ShaderType.
 */
using System;
using System.IO;
using Windows.Storage.Streams;
using Torrarex.SharpDXEngine.Rendering.Core;
using Torrarex.Win10.Core.Resources;
using Torrarex.Win10.Core.Storage;
using Torrarex.Win10.Core.Storage.Obsolete;
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using Torrarex.GameEngine.Core;

namespace Torrarex.SharpDXEngine.Rendering.Shaders
{
    public abstract class ShaderResourceLoader : ResourceLoader<ShaderResourcePackage>
    {
        /// <summary>
        /// Each subclass chooses this value, and every package built here receives it, so it
        /// decides which kind of shader the bytes become.
        /// </summary>
        protected abstract ShaderResourcePackage.ShaderResourceType ShaderType { get; }

        private readonly RenderDeviceManager _deviceManager;

        protected ShaderResourceLoader(RenderDeviceManager deviceManager) : base(FileManager.Current, EngineManagers.Resources)
        {
            _deviceManager = deviceManager;
        }

        protected override void LoadResource(string resourceFile, string id, string extension, object options, FileSource fileSource, Action<string, object> callback)
        {
            FileManager.OpenStream(resourceFile, FileSource.Installation, OpenMode.Read, (fn, stream) =>
            {
                LoadResource(stream, id, extension, options, callback);
            });
        }

        protected override void LoadResource(Stream stream, string id, string extension, object options, Action<string, object> callback)
        {
            // Disposing the reader also disposes the stream it wraps, and the stream is read in
            // one call of its full length, so it must report that length.
            using (var binaryReader = new BinaryReader(stream))
            {
                var resource = new ShaderResourcePackage(id, _deviceManager, binaryReader.ReadBytes((int)stream.Length), ShaderType);
                if (callback != null) callback(id, resource);
            }
        }

        protected override void UnloadResource(ShaderResourcePackage resource)
        {
            resource.Dispose();
        }
    }

    public class PixelShaderResourceLoader : ShaderResourceLoader
    {
        public override string TypeName
        {
            get { return "PixelShader"; }
        }

        protected override ShaderResourcePackage.ShaderResourceType ShaderType
        {
            get { return ShaderResourcePackage.ShaderResourceType.PixelShader; }
        }

        public PixelShaderResourceLoader(RenderDeviceManager deviceManager) : base(deviceManager)
        {
        }
    }

    public class VertexShaderResourceLoader : ShaderResourceLoader
    {
        public override string TypeName
        {
            get { return "VertexShader"; }
        }

        protected override ShaderResourcePackage.ShaderResourceType ShaderType
        {
            get { return ShaderResourcePackage.ShaderResourceType.VertexShader; }
        }

		public VertexShaderResourceLoader(RenderDeviceManager deviceManager) : base(deviceManager)
        {
        }
    }
}
