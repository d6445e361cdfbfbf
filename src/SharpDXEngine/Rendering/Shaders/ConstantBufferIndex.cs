namespace Torrarex.SharpDXEngine.Rendering.Shaders
{
    /// <summary>
    /// Represents an bound constant buffer index.
    /// </summary>
    public enum ConstantBufferIndex
    {
        /// <summary>
        /// Bound on Channel 1.
        /// </summary>
        PerFrame,

        /// <summary>
        /// Bound on Channel 2.
        /// </summary>
        PerObject,

        /// <summary>
        /// Bound on Channel 3.
        /// </summary>
        LightData
    }
}
