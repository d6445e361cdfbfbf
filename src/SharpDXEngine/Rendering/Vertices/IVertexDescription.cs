/*
 * Vertex formats describe themselves through their Direct3D 11 input elements, the stride of one
 * vertex, and a name.
 */
using Torrarex.GameEngine.Maths;
using SharpDX.Direct3D11;
using System.Runtime.CompilerServices;
using InputElement = SharpDX.Direct3D11.InputElement;

namespace Torrarex.SharpDXEngine.Rendering.Vertices
{
    public interface IVertexDescription
    {
        InputElement[] InputElements { get; }
        int Stride { get; }
        string Name { get; }
    }
}
