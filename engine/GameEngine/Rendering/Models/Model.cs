/*
 * Defines the model-loading contract and the abstract Model. A Model holds a triangle index list,
 * while subclasses supply vertex positions through GetVertexPositionAt. Initialize scans those
 * positions to build an axis-aligned bounding box. ClearData releases CPU-side data, and
 * subclasses can override it to drop their vertices too.
 */
using System;
using System.IO;
using Torrarex.GameEngine.Maths;

namespace Torrarex.GameEngine.Rendering.Models
{
    public delegate void ModelLoaderCallback(Model model);

    public interface IModelLoader
    {
        void LoadStream(Stream fileStream, ModelLoadingOptions options, ModelLoaderCallback callback);
    }

    public class ModelLoadingOptions
    {
        public float Scale { get; set; } = 1f;
        public bool InvertWinding { get; set; }
        public bool GenerateNormals { get; set; }
    }

    // An indexed triangle model; subclasses hold the vertices.
    public abstract class Model
    {
        /// <summary>
        /// Fixed at construction; Initialize takes it as the number of positions
        /// GetVertexPositionAt can return.
        /// </summary>
        private readonly int _vertexCount;

        protected Model(int vertexCount, ushort[] indices)
        {
            _vertexCount = vertexCount;
            Indices = indices;
        }

        public ushort[] Indices { get; private set; }

        public BoundingBox BoundingBox { get; private set; }

        protected abstract Vector3 GetVertexPositionAt(int index);

        // Computes the bounding box from the vertex positions.
        public void Initialize()
        {
            // With no vertices the box stays a default-constructed BoundingBox instead of reading
            // index 0.
            if (_vertexCount == 0)
            {
                BoundingBox = new BoundingBox();
                return;
            }

            // Seeding both extremes with the first vertex avoids sentinel values; positions
            // (1,2,0) and (-1,5,3) give min (-1,2,0) and max (1,5,3).
            Vector3 min = GetVertexPositionAt(0);
            Vector3 max = min;
            for (int i = 1; i < _vertexCount; i++)
            {
                Vector3 p = GetVertexPositionAt(i);
                min = new Vector3(Math.Min(min.X, p.X), Math.Min(min.Y, p.Y), Math.Min(min.Z, p.Z));
                max = new Vector3(Math.Max(max.X, p.X), Math.Max(max.Y, p.Y), Math.Max(max.Z, p.Z));
            }

            BoundingBox = new BoundingBox(min.X, min.Y, min.Z, max.X, max.Y, max.Z);
        }

        // Drops the CPU-side copy of the data once it lives on the device.
        public virtual void ClearData()
        {
            // Only the index array is dropped here, and BoundingBox stays valid afterwards.
            Indices = null;
        }
    }
}
