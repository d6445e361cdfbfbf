/*
 * Serves model files to the engine's resource system. The file variant opens the file through the
 * file manager and passes the stream to the stream variant. The stream variant picks a parser by
 * extension and wraps the parsed model in a ModelResourcePackage, which goes back through the
 * callback with its id. Unloading disposes that package.
 */
using System;
using System.IO;
using Torrarex.GameEngine.Core;
using Torrarex.GameEngine.Rendering;
using Torrarex.GameEngine.Rendering.Models;
using Torrarex.Win10.Core.Resources;
using Torrarex.Win10.Core.Storage.Obsolete;

namespace Torrarex.SharpDXEngine.Rendering.Models
{
    public class ModelResourceLoader : ResourceLoader<ModelResourcePackage>
    {
        public ModelResourceLoader()
            : base(FileManager.Current, EngineManagers.Resources)
        {
        }

        public override string TypeName { get { return "Model"; } }

        protected override void LoadResource(string resourceFile, string id, string extension, object options,
            FileSource fileSource, Action<string, object> callback)
        {
            FileManager.OpenStream(resourceFile, fileSource, OpenMode.Read, (fn, stream) => LoadResource(stream, id, extension, options, callback));
        }

        protected override void LoadResource(Stream stream, string id, string extension, object options, Action<string, object> callback)
        {
            IModelLoader loader;
            // Matching is exact and case-sensitive, so the extension must arrive upper-case with
            // its dot, such as ".OBJ". Any other value throws before the stream is read.
            switch (extension)
            {
                case ".OBJ":
                    loader = new ObjModelLoader();
                    break;
                case ".STATICMODEL":
                    loader = new StaticModelLoader();
                    break;
                default:
                    throw new NotSupportedException("Models with file extension: " + extension + " are not supported");
            }
            //The important thing is the stream is only used while you are reading it.
            loader.LoadStream(stream, options as ModelLoadingOptions, model =>
            {
                // Both loaders shown build a SharpDXModel, so the cast holds for them. The package
                // constructor then builds the GPU buffers from it.
                var modelResourcePackage = new ModelResourcePackage(model as SharpDXModel);
                callback?.Invoke(id, modelResourcePackage);
            });
        }

        protected override void UnloadResource (ModelResourcePackage resource)
        {
            resource.Dispose();
        }
    }
}
