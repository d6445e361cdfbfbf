using Torrarex.GameEngine.Maths;

namespace Torrarex.GameEngine.Particles.Mercury.Proxies
{
    /// <summary>
    /// A place an effect emits from, as the particle renderer reads it: a particle whose EffectProxyIndex is above 0
    /// is drawn with Proxies[index].World (or FinalWorld). Nothing emits through a proxy here, so Proxies holds only
    /// the empty slot 0.
    /// </summary>
    public class ParticleEffectProxy
    {
        public static ParticleEffectProxy[] Proxies = new ParticleEffectProxy[1];

        public Matrix World = Matrix.Identity;

        public Matrix FinalWorld = Matrix.Identity;
    }
}
