using Torrarex.GameEngine.Maths;

namespace Torrarex.SharpDXEngine.Rendering.Vertices
{
    /// <summary>
    /// Basic vertex type containing 3D position, normal and texture information.
    /// </summary>
    public struct VertexPositionNormalTexture : IVertexType
    {
        /// <summary>
        /// Position of the vertex in 3D space.
        /// </summary>
        public Vector4 Position;

        /// <summary>
        /// Normal vector of this vertex.
        /// </summary>
        public Vector3 Normal;

        /// <summary>
        /// Location of this vertex on a 2D texture.
        /// </summary>
        public Vector2 TexCoord;

        public Vector3 Position3
        {
            get { return new Vector3(Position.X, Position.Y, Position.Z);}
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
            Position.X = X;
            Position.Y = Y;
            Position.Z = Z;
            Position.W = 1.0f;
            Normal.X = nx;
            Normal.Y = ny;
            Normal.Z = nz;
            TexCoord.X = u;
            TexCoord.Y = v;
        }

        /// <summary>
        /// Constructs a new instance of VertexPositionNormalTexture.
        /// </summary>
        /// <param name="vPosition">Position of the vertex.</param>
        /// <param name="vNormal">Normal of the vertex.</param>
        /// <param name="vTexCoord">Texture coordinate of the vertex.</param>
        public VertexPositionNormalTexture(Vector3 vPosition, Vector3 vNormal, Vector2 vTexCoord)
        {
            Position = new Vector4(vPosition.X, vPosition.Y, vPosition.Z, 1.0f);
            Normal = vNormal;
            TexCoord = vTexCoord;
        }

        /// <summary>
        /// Vertex description for the <see cref="VertexPositionNormalTexture"/> type.
        /// </summary>
        public static readonly VertexDescription Desc = new VertexDescription()
            .Add(VertexElementAttribute.Current.POSITION())
            .Add(VertexElementAttribute.Current.NORMAL())
            .Add(VertexElementAttribute.Current.TEXTURE());

        /// <summary>
        /// Gets the vertex description of this type.
        /// </summary>
        /// <returns>Vertex description of this type of vertex.</returns>
        public VertexDescription GetVertexDescription()
        {
            return Desc;
        }
    }
}
