/*
 * Defines a vertex made of a homogeneous position and a color, plus one shared description that
 * tells Direct3D 11 how to read it. Both fields are read from input slot 0 as four floats each,
 * which makes a 32-byte vertex.
 */
using SharpDX.Direct3D11;
using SharpDX.DXGI;

using Torrarex.GameEngine.Maths;

namespace Torrarex.SharpDXEngine.Rendering.Vertices
{
    public struct VertexPositionColor
    {
        public Vector4 Position; //POSITION 
        public Color4 Color; //COLOR        

        public VertexPositionColor(Vector4 pos, Color4 color)
        {
            Position = pos;
            Color = color;
        }

        /// <summary>
        /// Turns a 3D point into homogeneous form by setting W to 1.
        /// </summary>
        public VertexPositionColor(Vector3 pos, Color4 color)
        {
            Position = new Vector4(pos, 1.0f);
            Color = color;
        }

        public static VertexPositionColorDesc Desc = new VertexPositionColorDesc();

        public class VertexPositionColorDesc : IVertexDescription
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

            public VertexPositionColorDesc()
            {
                InputElements = new InputElement[]
			    {
					    new InputElement("POSITION", 0, Format.R32G32B32A32_Float, 0, 0),
					    new InputElement("COLOR", 0, Format.R32G32B32A32_Float, 16, 0)
                };
                // 8 floats of 4 bytes give 32 bytes, which ends where COLOR ends (offset 16, 16
                // bytes). The struct fields must stay in this order for the offsets to match, and
                // Color4 must be four floats.
                Stride = SharpDX.Utilities.SizeOf<float>() * 8;
                Name = "VertexPositionColor";
            }
        }
    }
}
