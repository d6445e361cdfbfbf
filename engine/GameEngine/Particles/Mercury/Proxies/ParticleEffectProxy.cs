using System;
using Torrarex.GameEngine.Maths;

namespace Torrarex.GameEngine.Particles.Mercury.Proxies
{
    /// <summary>
    /// A place an effect emits from: particles released through a proxy live in its space and are drawn with its World
    /// (or FinalWorld = World x the renderer's transform). Every proxy gets a slot in Proxies; slot 0 stays empty.
    /// </summary>
    public class ParticleEffectProxy
    {
        private static readonly object Lock = new object();

        public static ParticleEffectProxy[] Proxies = new ParticleEffectProxy[1];

        public ParticleEffectProxy()
        {
            lock (Lock)
            {
                Index = Proxies.Length;
                var proxies = Proxies;
                Array.Resize(ref proxies, Index + 1);
                proxies[Index] = this;
                Proxies = proxies;
            }
        }

        public int Index { get; }

        public Matrix World = Matrix.Identity;

        public Matrix FinalWorld = Matrix.Identity;
    }
}
