/*
 * Defines a vertex of position, color and texture coordinate, together with a shared Direct3D 11
 * input layout that places the three fields back to back in slot 0. UpdateData overwrites all
 * three fields in place.
 */
using SharpDX.Direct3D11;
using SharpDX.DXGI;

using Torrarex.GameEngine.Maths;

namespace Torrarex.SharpDXEngine.Rendering.Vertices
{
    /// <summary>
    /// A vertex implementation holding a Position, a Color and a UV.
    /// </summary>
    public struct VertexPositionColorTexture
    {
        public Vector4 Position; //POSITION 
        public Color4 Color; //COLOR        
        public Vector2 TexCoord; //TEXCOORD        

        public VertexPositionColorTexture(Vector4 pos, Color4 color, Vector2 texcoord)
        {
            Position = pos;
            Color = color;
            TexCoord = texcoord;
        }

        public VertexPositionColorTexture(Vector3 pos, Color4 color, Vector2 texcoord)
        {
            Position = new Vector4(pos, 1.0f);
            Color = color;
            TexCoord = texcoord;
        }

        /// <summary>
        /// The ref arguments are only read, never written.
        /// </summary>
        public void UpdateData(ref Vector4 pos, ref Color4 color, ref Vector2 uv)
        {
            Position = pos;
            Color = color;
            TexCoord = uv;
        }

        /// <summary>
        /// One description object is shared by every use of this vertex type.
        /// </summary>
        public static VertexPositionColorTextureDesc Desc = new VertexPositionColorTextureDesc();

        public class VertexPositionColorTextureDesc : IVertexDescription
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

            public VertexPositionColorTextureDesc()
            {
                InputElements = new InputElement[] 
			    {
					    new InputElement("POSITION", 0, Format.R32G32B32A32_Float,0,0),
					    new InputElement("COLOR",0, Format.R32G32B32A32_Float,16,0),
					    new InputElement("TEXCOORD", 0, Format.R32G32_Float,32,0)
                };
                // 10 floats make 40 bytes: POSITION is 0–15, COLOR is 16–31 and TEXCOORD is 32–39.
                // Reordering the struct fields would break these offsets.
                Stride = SharpDX.Utilities.SizeOf<float>() * 10;
                Name = "VertexPositionColorTexture";
            }
        }
    }
}
