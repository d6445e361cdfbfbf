using Torrarex.GameEngine.Rendering;

namespace Torrarex.GameEngine.Tween
{
    // What tweens and the render list read and animate on a node.
    public interface ITweenable
    {
        /// <summary>
        /// Get-only: through this interface the material cannot be replaced.
        /// </summary>
        IMaterial Material { get; }

        float Z { get; set; }
    }
}
