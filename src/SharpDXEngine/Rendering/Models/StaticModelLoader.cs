/*
 * Reads a binary static model: a header, then NumVertices vertices of eight floats each (position,
 * normal, texture coordinate), then NumIndices 16-bit indices read as triangles. Loading options
 * scale positions, swap the first and third index of each triangle, or replace the stored normals
 * with ones generated from the faces. StaticModelHeader writes and reads the header in the same
 * field order. The finished SharpDXModel goes to the callback.
 */
using System;
using System.IO;
using Torrarex.GameEngine.Core;
using Torrarex.GameEngine.Maths;
using Torrarex.GameEngine.Rendering;
using Torrarex.GameEngine.Rendering.Models;
using Torrarex.SharpDXEngine.Rendering.Vertices;
using SharpDX.Direct3D;

namespace Torrarex.SharpDXEngine.Rendering.Models
{
    /// <summary>
    /// On disk the header is 10 bytes: a 16-bit version, then 32-bit vertex and index counts, all
    /// in BinaryWriter's little-endian order.
    /// </summary>
    public struct StaticModelHeader
    {
        public const short StaticModelVersion = 1;

        public short Version;
        public int NumVertices;
        public int NumIndices;

        public StaticModelHeader(int numVertices, int numIndices)
        {
            Version = StaticModelVersion;
            NumIndices = numIndices;
            NumVertices = numVertices;
        }

        public void WriteToStream(BinaryWriter writer)
        {
            writer.Write(Version);
            writer.Write(NumVertices);
            writer.Write(NumIndices);
        }

        public static void ReadFromStream(BinaryReader reader, out StaticModelHeader header)
        {
            // Initializers run in order, so the fields are read in the order WriteToStream wrote
            // them. The version set by the constructor is replaced by the stored one.
            header = new StaticModelHeader(0, 0)
            {
                Version = reader.ReadInt16(),
                NumVertices = reader.ReadInt32(),
                NumIndices = reader.ReadInt32()
            };
        }
    }

    public class StaticModelLoader : IModelLoader
    {

        public void Load(string filename, ModelLoadingOptions options, ModelLoaderCallback callback)
        {
            var fileManager = Win10.Core.Storage.Obsolete.FileManager.Current;
            fileManager.OpenStream(filename, Win10.Core.Storage.Obsolete.FileSource.Assets, Win10.Core.Storage.Obsolete.OpenMode.Read, (fn, fileStream) =>
            {
                LoadStream(fileStream, options, callback);
            });
        }

        public void LoadStream(Stream fileStream, ModelLoadingOptions options, ModelLoaderCallback callback)
        {
            options = options ?? new ModelLoadingOptions();
            // The reader, and with it the stream, is disposed only after the callback at the end
            // has run.
            using (var reader = new BinaryReader(fileStream))
            {
                //Read header
                StaticModelHeader header;
                StaticModelHeader.ReadFromStream(reader, out header);

                //Read vertices
                var verts = new VertexPositionNormalTexture[header.NumVertices];
                for (var i = 0; i < header.NumVertices; i++)
                {
                    // Each vertex takes 32 bytes. The scale applies only to the position, and W is
                    // fixed at 1.
                    verts[i] = new VertexPositionNormalTexture
                    {
                        Position =
                        {
                            X = reader.ReadSingle()*options.Scale,
                            Y = reader.ReadSingle()*options.Scale,
                            Z = reader.ReadSingle()*options.Scale,
                            W = 1.0f
                        },
                        Normal =
                        {
                            X = reader.ReadSingle(),
                            Y = reader.ReadSingle(),
                            Z = reader.ReadSingle()
                        },
                        TexCoord =
                        {
                            X = reader.ReadSingle(),
                            Y = reader.ReadSingle()
                        }
                    };
                    if (options.GenerateNormals)
                        verts[i].Normal = Vector3.Zero;   //generated normals replace the stored ones
                }

                //Read indicies
                var faceCount = header.NumIndices / 3;
                var indices = new ushort[header.NumIndices];

                var faceIdx = 0;
                var indexOffset = 0;
                while (faceIdx < faceCount)
                {
                    var i1 = reader.ReadUInt16();
                    var i2 = reader.ReadUInt16();
                    var i3 = reader.ReadUInt16();

                    // Inverting swaps the first and third index, so stored 4 5 6 becomes 6 5 4.
                    indices[indexOffset] = options.InvertWinding ? i3 : i1;
                    indices[indexOffset + 1] = i2;
                    indices[indexOffset + 2] = options.InvertWinding ? i1 : i3;

                    if (options.GenerateNormals)
                    {
                        var p0 = verts[indices[indexOffset]].Position3;   //the winding kept in indices (inverted or not), as for .obj
                        var p1 = verts[i2].Position3;
                        var p2 = verts[indices[indexOffset + 2]].Position3;
                        // The face normal is added to all three corners, which were zeroed while
                        // reading vertices. Each sum is normalised after every triangle is in.
                        var n = Vector3.Normalize(Vector3.Cross(p1 - p0, p2 - p0));

                        verts[i1].Normal += n;
                        verts[i2].Normal += n;
                        verts[i3].Normal += n;
                    }

                    faceIdx++;
                    indexOffset += 3;
                }

                //Normalis normals
                if(options.GenerateNormals)
                for (var i = 0; i < header.NumVertices; i++)
                    verts[i].Normal = Vector3.Normalize(verts[i].Normal);

                //pass return value back to caller
                var model = new SharpDXModel(verts, indices);
                callback?.Invoke(model);
            }
        }
    }
}
