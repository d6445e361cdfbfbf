using System.Collections.Generic;
using Torrarex.GameEngine.Maths;
using Torrarex.GameEngine.Particles.Mercury.Emitters;
using Torrarex.GameEngine.Particles.Mercury.Proxies;

namespace Torrarex.GameEngine.Particles.Mercury
{
    /// <summary>
    /// A set of emitters triggered and updated together. A game triggers it (at a position or through a proxy)
    /// and calls Update with the elapsed seconds each frame; a particle renderer draws the live particles.
    /// </summary>
    public class ParticleEffect
    {
        public List<AbstractEmitter> Emitters { get; } = new List<AbstractEmitter>();

        // The proxies this effect has emitted through; null until the first one.
        public List<ParticleEffectProxy> Proxies { get; private set; }

        public void Trigger(Vector3 position)
        {
            lock (Emitters) // a renderer adds loaded emitters from another thread
            foreach (var emitter in Emitters)
            {
                emitter.Trigger(position);
            }
        }

        // Emits at the proxy's origin; the particles follow the proxy's World.
        public void Trigger(ParticleEffectProxy proxy)
        {
            // The list is created on first use. Contains keeps each proxy once, so SetFinalWorld
            // updates it once per call.
            Proxies = Proxies ?? new List<ParticleEffectProxy>();
            if (!Proxies.Contains(proxy))
            {
                Proxies.Add(proxy);
            }
            lock (Emitters) // a renderer adds loaded emitters from another thread
            foreach (var emitter in Emitters)
            {
                // Particles start at the proxy's local origin and are tagged with its Index, so
                // they follow that proxy's world.
                emitter.Trigger(Vector3.Zero, proxy.Index);
            }
        }

        public void Update(float elapsedSeconds)
        {
            lock (Emitters) // a renderer adds loaded emitters from another thread
            foreach (var emitter in Emitters)
            {
                emitter.Update(elapsedSeconds);
            }
        }

        /// <summary>
        /// FinalWorld applies the proxy's World first, then baseMatrix (row-vector order). With no
        /// proxies this does nothing.
        /// </summary>
        public void SetFinalWorld(ref Matrix baseMatrix)
        {
            if (Proxies == null)
                return;
            foreach (var proxy in Proxies)
            {
                proxy.FinalWorld = proxy.World * baseMatrix;
            }
        }

        // Copies the emitters' settings; the copies have no particles or material yet.
        public ParticleEffect DeepCopy()
        {
            var copy = new ParticleEffect();
            // The copies keep the template's emitter order.
            foreach (var emitter in Emitters)
            {
                copy.Emitters.Add(emitter.DeepCopy());
            }
            return copy;
        }
    }
}
