using System;
using System.Globalization;
using System.IO;
using Torrarex.GameEngine.Maths;
using Torrarex.Win10.Core.Storage.Obsolete;

namespace Torrarex.SharpDXEngine.Rendering.Textures
{
    /// <summary>
    /// Loads a Cheetah-Texture-Packer text atlas (.cheetah): an optional "textures: file" line, then one frame per line,
    /// "name x y width height [more fields]", separated by tabs (or by spaces when a line has no tab), in texture pixels. Frames keep the file order.
    /// </summary>
    public class PackedTextureAtlasResourceLoader : TextureAtlasResourceLoader
    {
        public override string TypeName { get { return "PackedTextureAtlas"; } }

        protected override void LoadResource(string resourceFile, string id, string extension, object options, FileSource fileSource, Action<string, object> callback)
        {
            FileManager.OpenStream(resourceFile, fileSource, OpenMode.Read, (fn, stream) => { LoadResource(stream, id, extension, options, callback); });
        }

        protected override void LoadResource(Stream stream, string id, string extension, object options, Action<string, object> callback)
        {
            var data = new PackedTextureAtlasData();
            using (var reader = new StreamReader(stream))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    var separator = line.IndexOf('\t') >= 0 ? '\t' : ' ';
                    var fields = line.Split(separator, StringSplitOptions.RemoveEmptyEntries);
                    if (fields.Length < 5 || line.StartsWith("textures:"))
                        continue;
                    data.Frames.Add(new Rectangle(Parse(fields[1]), Parse(fields[2]), Parse(fields[3]), Parse(fields[4])));
                }
            }

            if (callback != null)
                callback(id, new TextureAtlasResourcePackage(data));
        }

        private static float Parse(string field)
        {
            return float.Parse(field, CultureInfo.InvariantCulture);
        }
    }
}
