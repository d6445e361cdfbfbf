/*
 * Shader technique choices, where Num equals the count of techniques before it.
 */
namespace Torrarex.SharpDXEngine.Rendering.Shaders
{
    public enum ShaderTechnique
    {
        Default = 0,
        Instanced = 1,
        Num = 2
    }
}
