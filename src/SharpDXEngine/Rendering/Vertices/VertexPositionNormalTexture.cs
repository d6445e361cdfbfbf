using SharpDX.Direct3D11;
using SharpDX.DXGI;

using Torrarex.GameEngine.Maths;

namespace Torrarex.SharpDXEngine.Rendering.Vertices
{
    /// <summary>
    /// Basic vertex type containing 3D position, normal and texture information.
    /// </summary>
    public struct VertexPositionNormalTexture
    {
        /// <summary>
        /// Position of the vertex in 3D space.
        /// </summary>
        public Vector4 Position; //POSITION        
        /// <summary>
        /// Normal vector of this vertex.
        /// </summary>
        public Vector3 Normal; //NORMAL
        /// <summary>
        /// Location of this vertex on a 2D texture.
        /// </summary>
        public Vector2 TexCoord; //TEXCOORD

        /// <summary>
        /// Reads and writes only XYZ; W keeps its current value.
        /// </summary>
        public Vector3 Position3
        {
            get
            {
                return new Vector3(Position.X, Position.Y, Position.Z);
            }
            set
            {
                Position.X = value.X;
                Position.Y = value.Y;
                Position.Z = value.Z;
            }
        }

        /// <summary>
        /// Constructs a new instance of VertexPositionNormalTexture.
        /// </summary>
        /// <param name="X">X component of the vertices position.</param>
        /// <param name="Y">Y component of the vertices position.</param>
        /// <param name="Z">Z component of the vertices position.</param>
        /// <param name="nx">X component of the vertices normal.</param>
        /// <param name="ny">Y component of the vertices normal.</param>
        /// <param name="nz">Z component of the vertices normal.</param>
        /// <param name="u">U component of the vertices texture coordinate.</param>
        /// <param name="v">V component of the vertices texture coordinate.</param>
        public VertexPositionNormalTexture(float X, float Y, float Z, 
            float nx, float ny, float nz, 
            float u, float v)
        {            
            // W is 1 so the position is treated as a point and picks up the translation of a
            // transform.
            Position = new Vector4(X, Y, Z, 1.0f);
            Normal = new Vector3(nx, ny, nz);
            TexCoord = new Vector2(u, v);
        }

        public VertexPositionNormalTexture(Vector4 pos, Vector3 normal, Vector2 texcoord)
        {
            // W is taken as given and not forced to 1.
            Position = pos;
            Normal = normal;
            TexCoord = texcoord;
        }

        /// <summary>
        /// Constructs a new instance of VertexPositionNormalTexture.
        /// </summary>
        /// <param name="pos">Position of the vertex.</param>
        /// <param name="normal">Normal of the vertex.</param>
        /// <param name="texcoord">Texture coordinate of the vertex.</param>
        public VertexPositionNormalTexture(Vector3 pos, Vector3 normal, Vector2 texcoord)
        {
            Position = new Vector4(pos, 1.0f);
            Normal = normal;
            TexCoord = texcoord;
        }

        /// <summary>
        /// One shared description for every vertex of this type.
        /// </summary>
        public static VertexPositionNormalTextureDesc Desc = new VertexPositionNormalTextureDesc();

        public class VertexPositionNormalTextureDesc : IVertexDescription
        {           
            public InputElement[] InputElements
            {
                get;
                private set;
            }

            public int Stride
            {
                get;
                private set;
            }

            public string Name
            {
                get;
                private set;
            }

            public VertexPositionNormalTextureDesc()
            {
                // Offsets follow the field order: POSITION uses 16 bytes at 0, NORMAL 12 at 16,
                // TEXCOORD 8 at 28. That totals 36 bytes, or 9 floats, which is the Stride.
                // Changing a field means changing these offsets and the stride together.
                InputElements = new InputElement[]
                {
                        new InputElement("POSITION", 0, Format.R32G32B32A32_Float, 0, 0),
					    new InputElement("NORMAL", 0, Format.R32G32B32_Float,16,0),
					    new InputElement("TEXCOORD", 0, Format.R32G32_Float, 28, 0)
                };
                Stride = SharpDX.Utilities.SizeOf<float>() * 9;
                Name = "VertexPositionNormalTexture";
            }
        }
    }
}
