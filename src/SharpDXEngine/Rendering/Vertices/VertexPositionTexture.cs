/*
 * Defines a vertex of homogeneous position and texture coordinate, with a shared Direct3D 11
 * description that places both in input slot 0 for a 24-byte vertex.
 */
using SharpDX.Direct3D11;
using SharpDX.DXGI;

using Torrarex.GameEngine.Maths;

namespace Torrarex.SharpDXEngine.Rendering.Vertices
{
    public struct VertexPositionTexture
    {
        public Vector4 Position; //POSITION 
        public Vector2 TexCoord; //TEXCOORD        

        public VertexPositionTexture(Vector4 pos, Vector2 texcoord)
        {
            Position = pos;
            TexCoord = texcoord;
        }

        /// <summary>
        /// A 3D position is widened with W set to 1.
        /// </summary>
        public VertexPositionTexture(Vector3 pos, Vector2 texcoord)
        {
            Position = new Vector4(pos, 1.0f);
            TexCoord = texcoord;
        }

        /// <summary>
        /// A single description instance is shared by this vertex type.
        /// </summary>
        public static VertexPositionTextureDesc Desc = new VertexPositionTextureDesc();

        public class VertexPositionTextureDesc : IVertexDescription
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

            public VertexPositionTextureDesc()
            {
                // The last constructor argument is the input slot, so both elements are read from
                // slot 0.
                InputElements = new InputElement[]
			    {
					    new InputElement("POSITION", 0, Format.R32G32B32A32_Float, 0, 0),
					    new InputElement("TEXCOORD", 0, Format.R32G32_Float, 16, 0)
                };
                // 6 floats make 24 bytes: POSITION 0–15 and TEXCOORD 16–23, matching the field
                // order.
                Stride = SharpDX.Utilities.SizeOf<float>() * 6;
                Name = "VertexPositionTexture";
            }
        }
    }
}
