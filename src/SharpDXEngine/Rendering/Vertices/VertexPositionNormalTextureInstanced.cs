/*
 * Defines a vertex that carries position, normal and texture coordinate plus an instance index,
 * along with the Direct3D 11 layout that feeds it from slot 0. CopyIn fills one from a plain
 * VertexPositionNormalTexture and stamps an instance index onto it. The layout exposes that index
 * to shaders as TEXCOORD with semantic index 1.
 */
using SharpDX.Direct3D11;
using SharpDX.DXGI;

using Torrarex.GameEngine.Maths;

namespace Torrarex.SharpDXEngine.Rendering.Vertices
{
    public struct VertexPositionNormalTextureInstanced
    {
        public Vector4 Position; //POSITION        
        public Vector3 Normal; //NORMAL
        public Vector2 TexCoord; //TEXCOORD
        /// <summary>
        /// Stored as a float because the layout reads it as R32_Float.
        /// </summary>
        public float InstanceIdx;

        /// <summary>
        /// Read-only and drops W; unlike VertexPositionNormalTexture, this type has no setter.
        /// </summary>
        public Vector3 Position3
        {
            get
            {
                return new Vector3(Position.X, Position.Y, Position.Z);
            }
        }

        public VertexPositionNormalTextureInstanced(Vector4 pos, Vector3 normal, Vector2 texcoord)
        {
            Position = pos;
            Normal = normal;
            TexCoord = texcoord;
            InstanceIdx = 0;
        }

        public VertexPositionNormalTextureInstanced(Vector3 pos, Vector3 normal, Vector2 texcoord)
        {
            Position = new Vector4(pos, 1.0f);
            Normal = normal;
            TexCoord = texcoord;
            InstanceIdx = 0;
        }

        /// <summary>
        /// The int index is converted to a float; whole values up to 16777216 convert exactly.
        /// </summary>
        public void CopyIn(ref VertexPositionNormalTexture vtx, int instanceIdx)
        {
            Position = vtx.Position;
            Normal = vtx.Normal;
            TexCoord = vtx.TexCoord;
            InstanceIdx = instanceIdx;
        }

        public static VertexPositionNormalTextureInstancedDesc Desc = new VertexPositionNormalTextureInstancedDesc();

        public class VertexPositionNormalTextureInstancedDesc : IVertexDescription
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

            public VertexPositionNormalTextureInstancedDesc()
            {
                InputElements = new InputElement[]
                {
                        new InputElement("POSITION", 0, Format.R32G32B32A32_Float, 0, 0),
					    new InputElement("NORMAL", 0, Format.R32G32B32_Float,16,0),
					    new InputElement("TEXCOORD", 0, Format.R32G32_Float, 28, 0),
                        new InputElement("TEXCOORD",1, Format.R32_Float, 36,0)
                };

                // 10 floats make 40 bytes: POSITION 0–15, NORMAL 16–27, TEXCOORD0 28–35, and
                // TEXCOORD1 (the instance index) 36–39.
                Stride = SharpDX.Utilities.SizeOf<float>() * 10;
                Name = "VertexPositionNormalTextureInstanced";
            }
        }
    }
}
