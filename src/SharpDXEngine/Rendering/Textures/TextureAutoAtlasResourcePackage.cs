/*
 * Registers each named sub-rectangle of an atlas texture as a texture resource of its own, read
 * from a binary stream. Both names in each entry are taken within the resource group given to the
 * constructor. Each new resource reuses the atlas's loader and wraps the atlas handle and its
 * rectangle. Its loaded flag follows the atlas's.
 */
using System.Collections.Generic;
using System.IO;
using Torrarex.GameEngine.Core;
using Torrarex.GameEngine.Maths;
using Torrarex.Win10.Core.Resources;

namespace Torrarex.SharpDXEngine.Rendering.Textures
{
    public class TextureAutoAtlasResourcePackage
    {
        public List<string> AtlasedTextures { get; private set; }
        public string ResourceGroup { get; private set; }

        public TextureAutoAtlasResourcePackage(string resourceGroup)
        {
            ResourceGroup = resourceGroup;
            AtlasedTextures = new List<string>();
        }

        public void DeserializeBinary(Stream binaryStream)
        {
            // Disposing the reader also closes the passed stream.
            using (var reader = new BinaryReader(binaryStream))
            {
                // Layout: a UInt16 entry count, then per entry two length-prefixed strings and
                // four UInt16 values (X, Y, Width, Height). A count of 0 adds nothing.
                var numberOfTextures = reader.ReadUInt16();
                for (var i = 0; i < numberOfTextures; i++)
                {
                    var resourceName = ReadString(reader);
                    var textureResourceName = ReadString(reader);

                    var rect = new Rectangle
                    {
                        X = reader.ReadUInt16(),
                        Y = reader.ReadUInt16(),
                        Width = reader.ReadUInt16(),
                        Height = reader.ReadUInt16()
                    };

                    var realResourceId = ResourcePath.Create(ResourceGroup, resourceName);
                    var realTextureResourceId = ResourcePath.Create(ResourceGroup, textureResourceName);

                    AtlasedTextures.Add(realResourceId);

                    // The atlas must already be registered for this lookup.
                    var textureAtlasHandle = EngineManagers.Resources.GetResource(realTextureResourceId);
                    var textureHandle = EngineManagers.Resources.AddResource(realResourceId, textureAtlasHandle.ResourceLoader, new Texture2DResourcePackage(textureAtlasHandle, ref rect));
                    
                    textureHandle.IsLoaded = textureAtlasHandle.IsLoaded;

                    // An atlas that is still loading updates the sub-texture's flag when it raises
                    // Loaded.
                    if (!textureHandle.IsLoaded)
                        textureAtlasHandle.Loaded += (s, args) => { textureHandle.IsLoaded = textureAtlasHandle.IsLoaded; };
                }
            }
        }

        private string ReadString(BinaryReader reader)
        {
            // The prefix counts characters, not bytes, so a prefix of 5 reads five decoded chars.
            int length = reader.ReadInt32();
            return new string(reader.ReadChars(length));
        }
    }
}
