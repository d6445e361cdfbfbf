using Torrarex.GameEngine.Maths;

namespace Torrarex.GameEngine.Particles.Mercury
{
    public enum BillboardStyle
    {
        FullyFacingCamera,
        AffectingRotation,
        // Turns only around BillboardRotationalAxis (or the velocity).
        Cylindrical
    }

    public struct Particle
    {
        public Vector3 Position;
        public Vector3 Velocity;
        public Vector3 Rotation;
        public float Scale;
        public float BaseScale;
        // Packed like Color4.ToAbgr: A<<24 | B<<16 | G<<8 | R.
        public uint Colour;
        // Seconds since release.
        public float Age;
        // Index into ParticleEffectProxy.Proxies; 0 = no proxy.
        public int EffectProxyIndex;
    }

    /// <summary>
    /// Walks the active part of an emitter's ring buffer, oldest particle first.
    /// </summary>
    public struct ParticleIterator
    {
        private readonly Particle[] _particles;
        private readonly int _budget;
        private int _index;
        private int _remaining;

        public ParticleIterator(Particle[] particles, int budget, int activeIndex, int activeCount)
        {
            _particles = particles;
            _budget = budget;
            _index = activeIndex;
            _remaining = activeCount;
        }

        public Particle First => _particles[_index];

        public bool MoveNextReadOnly(ref Particle particle)
        {
            if (--_remaining <= 0)
            {
                return false;
            }
            _index = (_index + 1) % _budget;
            particle = _particles[_index];
            return true;
        }
    }
}
