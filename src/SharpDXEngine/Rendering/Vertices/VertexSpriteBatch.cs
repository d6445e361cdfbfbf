/*
 * Defines the sprite-batch vertex: position, color, UV and two per-vertex scalars, brightness and
 * alpha threshold. A Direct3D 11 layout passes the two scalars to shaders as extra texture
 * coordinates. UpdateData rewrites all fields of an existing vertex in place.
 */
using SharpDX.Direct3D11;
using SharpDX.DXGI;

using Torrarex.GameEngine.Maths;

namespace Torrarex.SharpDXEngine.Rendering.Vertices
{
    public struct VertexSpriteBatch
    {
        public Vector4 Position; //POSITION 
        public Color4 Color; //COLOR        
        public Vector2 TexCoord; //TEXCOORD        
        /// <summary>
        /// Declared before AlphaThreshold, so brightness sits at offset 40 (TEXCOORD1) and the
        /// threshold at 44 (TEXCOORD2). Swapping the two fields would swap what the shader
        /// receives.
        /// </summary>
        public float Brightness;
        public float AlphaThreshold;

        /// <summary>
        /// Defaults are brightness 1 and threshold 0; the 3D position gets W set to 1.
        /// </summary>
        public VertexSpriteBatch(Vector3 pos, Color4 color, Vector2 texcoord, float brightness = 1.0f, float alphaThreshold = 0.0f)
        {
            Position = new Vector4(pos, 1.0f);
            Color = color;
            TexCoord = texcoord;
            AlphaThreshold = alphaThreshold;
            Brightness = brightness;
        }

        public void UpdateData(ref Vector3 pos, ref Color4 color, ref Vector2 uv, float brightness, float alphaThreshold)
        {
            Position = new Vector4(pos, 1.0f);
            Color = color;
            TexCoord = uv;
            AlphaThreshold = alphaThreshold;
            Brightness = brightness;
        }

        public static VertexSpriteBatchDesc Desc = new VertexSpriteBatchDesc();

        public class VertexSpriteBatchDesc : IVertexDescription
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

            public VertexSpriteBatchDesc()
            {
                InputElements = new InputElement[]
			    {
					    new InputElement("POSITION", 0, Format.R32G32B32A32_Float, 0, 0),
					    new InputElement("COLOR", 0, Format.R32G32B32A32_Float, 16, 0),
					    new InputElement("TEXCOORD", 0, Format.R32G32_Float, 32, 0),
					    new InputElement("TEXCOORD",1, Format.R32_Float, 40,0),
                        new InputElement("TEXCOORD",2, Format.R32_Float, 44,0)
                };
                // 12 floats make 48 bytes: TEXCOORD2 starts at offset 44 and adds 4.
                Stride = SharpDX.Utilities.SizeOf<float>() * 12;
                Name = "VertexSpriteBatch";
            }
        }
    }
}
