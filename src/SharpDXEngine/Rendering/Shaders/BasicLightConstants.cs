/*
 * Lighting constants for ambient color and three lights; each Vector3 starts its own 16-byte
 * register, leaving four bytes of padding after it, and ten registers give 160 bytes.
 */
using Torrarex.GameEngine.Maths;
using System.Runtime.InteropServices;

namespace Torrarex.SharpDXEngine.Rendering.Shaders
{
    /// <summary>
    /// Light Data [optional].
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size = 10*16)]
    public struct BasicLightConstants
    {
        [FieldOffset(0)]
        public Vector3 AmbientColor;

        /// <summary>
        /// Values are grouped by kind, so each light's direction, diffuse color and specular color
        /// sit 48 bytes apart, e.g. light 1 at 16, 64 and 112.
        /// </summary>
        [FieldOffset(16)]
        public Vector3 LightDirection1;

        [FieldOffset(32)]
        public Vector3 LightDirection2;
        
        [FieldOffset(48)]
        public Vector3 LightDirection3;
        
        [FieldOffset(64)]
        public Vector3 LightDiffuseColor1;
        
        [FieldOffset(80)]
        public Vector3 LightDiffuseColor2;
        
        [FieldOffset(96)]
        public Vector3 LightDiffuseColor3;
        
        [FieldOffset(112)]
        public Vector3 LightSpecularColor1;
        
        [FieldOffset(128)]
        public Vector3 LightSpecularColor2;
        
        [FieldOffset(144)]
        public Vector3 LightSpecularColor3;
    }
}
