/*
 * Defines a vertex of position, texture coordinate and instance index, along with the Direct3D 11
 * layout that gives the index to shaders as a second texture coordinate.
 */
using SharpDX.Direct3D11;
using SharpDX.DXGI;

using Torrarex.GameEngine.Maths;

namespace Torrarex.SharpDXEngine.Rendering.Vertices
{
    /// <summary>
    /// A vertex implementation holding a Position, a UV and an instance index.
    /// </summary>
    public struct VertexPositionTextureInstanced
    {
        public Vector4 Position; //POSITION 
        public Vector2 TexCoord; //TEXCOORD        
        /// <summary>
        /// A float to match the R32_Float element. Both constructors leave it at 0, so callers must
        /// set it afterwards if a vertex belongs to another instance.
        /// </summary>
        public float InstanceIdx;

        public VertexPositionTextureInstanced(Vector4 pos, Vector2 texcoord)
        {
            Position = pos;
            TexCoord = texcoord;
            InstanceIdx = 0.0f;
        }

        public VertexPositionTextureInstanced(Vector3 pos, Vector2 texcoord)
        {
            Position = new Vector4(pos, 1.0f);
            TexCoord = texcoord;
            InstanceIdx = 0.0f;
        }

        public static VertexPositionTextureInstancedDesc Desc = new VertexPositionTextureInstancedDesc();

        public class VertexPositionTextureInstancedDesc : IVertexDescription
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

            public VertexPositionTextureInstancedDesc()
            {
                // TEXCOORD appears twice, with semantic indices 0 and 1, so the shader tells the
                // UV and the instance index apart by index.
                InputElements = new InputElement[] 
			    {
					    new InputElement("POSITION", 0, Format.R32G32B32A32_Float,0,0),
					    new InputElement("TEXCOORD", 0, Format.R32G32_Float,16,0),
					    new InputElement("TEXCOORD",1, Format.R32_Float, 24,0)
                };
                // 7 floats make 28 bytes: POSITION 0–15, TEXCOORD0 16–23 and TEXCOORD1 24–27.
                Stride = SharpDX.Utilities.SizeOf<float>() * 7;
                Name = "VertexPositionTextureInstanced";
            }
        }
    }
}
