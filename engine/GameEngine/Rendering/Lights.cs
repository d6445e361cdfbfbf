/*
 * Declares the light types and LightMask, the 64-bit set that decides which lights a material
 * receives. A light's LightId is the bit it occupies in that set. The visitor collects ILight
 * instances per frame, while AmbientLight carries the scene-wide term.
 */
using Torrarex.GameEngine.Maths;

namespace Torrarex.GameEngine.Rendering
{
    public interface ILightCollection
    {
    }

    public interface ILight
    {
        // Bit index in a LightMask (0..63).
        int LightId { get; }
    }

    public interface IDirectionalLight : ILight
    {
        Color3 DiffuseColor { get; }
        float DiffusePower { get; }
        Vector3 Direction { get; }
        Matrix SceneTransform { get; }
        Color3 SpecularColor { get; }
        float SpecularPower { get; }
    }

    // The set of light ids a material receives, one bit per id (0..63).
    public class LightMask
    {
        /// <summary>
        /// Starts at zero, so a new mask enables no light until EnableAll is called.
        /// </summary>
        private ulong _mask;

        public void EnableAll()
        {
            _mask = ulong.MaxValue;
        }

        public void Disable(int lightId)
        {
            // Shift counts on a ulong use only their low six bits, so an id of 64 acts like 0 and
            // clears bit 0.
            _mask &= ~(1UL << lightId);
        }

        public bool LightEnabled(int lightId)
        {
            return (_mask & (1UL << lightId)) != 0;
        }
    }

    public abstract class Light : ILight
    {
        public int LightId { get; set; }
    }

    // The scene's ambient term: Color scaled by Power.
    public class AmbientLight : Light
    {
        public Color3 Color { get; set; } = Color3.White;
        public float Power { get; set; } = 1f;
    }

    public class DirectionalLight : Light, IDirectionalLight
    {
        public Color3 DiffuseColor { get; set; } = Color3.White;
        public float DiffusePower { get; set; } = 1f;
        public Vector3 Direction { get; set; } = new Vector3(0f, 0f, 1f);
        /// <summary>
        /// Always identity, whatever Direction holds.
        /// </summary>
        public Matrix SceneTransform => Matrix.Identity;
        public Color3 SpecularColor { get; set; } = Color3.White;
        public float SpecularPower { get; set; }
    }
}
