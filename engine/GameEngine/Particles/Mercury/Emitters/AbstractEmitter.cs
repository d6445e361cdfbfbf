using System;
using Torrarex.GameEngine.Core;
using Torrarex.GameEngine.Maths;
using Torrarex.GameEngine.Rendering;
using Torrarex.Win10.Core.Resources;

namespace Torrarex.GameEngine.Particles.Mercury.Emitters
{
    /// <summary>
    /// Releases particles into a ring buffer of Budget slots and ages them: each moves by its velocity and is
    /// retired once older than Term seconds. Particles are released in order, so the oldest is at ActiveIndex.
    /// </summary>
    public abstract class AbstractEmitter
    {
        protected Random Random = new Random();

        public int Budget { get; set; } = 100;

        // Lifetime of a particle in seconds.
        public float Term { get; set; } = 1.0f;

        public int ReleaseQuantity { get; set; } = 1;
        public float ReleaseSpeed { get; set; }
        public float ReleaseScale { get; set; } = 1.0f;
        public Color4 ReleaseColour { get; set; } = new Color4(1.0f, 1.0f, 1.0f, 1.0f);

        // Texture file name; resolved as ParticleTextureAssetGroup / (ForceAssetPrefix + ParticleTexture).
        public string ParticleTexture { get; set; }
        public string ParticleTextureAssetGroup { get; set; }
        public string ForceAssetPrefix { get; set; }

        public BillboardStyle BillboardStyle { get; set; }
        public Vector3 BillboardRotationalAxis { get; set; } = Vector3.UnitY;
        public bool UseVelocityAsBillboardAxis { get; set; }

        public IMaterial Material { get; private set; }

        public Particle[] Particles { get; private set; }
        public int ActiveIndex { get; private set; }
        public int ActiveParticlesCount { get; private set; }
        public bool Initialised { get; private set; }

        public string TextureResourcePath
        {
            get
            {
                var name = ForceAssetPrefix + ParticleTexture;
                return ParticleTextureAssetGroup == null ? name : ResourcePath.Create(ParticleTextureAssetGroup, name);
            }
        }

        // Drops the runtime state (particles, material) so the emitter starts afresh, e.g. as a copy of a template.
        public void Construct()
        {
            Particles = null;
            ActiveIndex = 0;
            ActiveParticlesCount = 0;
            Initialised = false;
            Material = null;
            Random = new Random();
        }

        public void Initialise()
        {
            Particles = new Particle[Budget];
            ActiveIndex = 0;
            ActiveParticlesCount = 0;
            Initialised = true;
        }

        // Creates the emitter's material and loads it with its texture; the callback may run on another thread.
        // Textured, not Particle: the renderer draws an emitter only through a textured material, and
        // ParticleMaterial (the node's material) holds no texture.
        public void LoadContent(Action<AbstractEmitter> callback)
        {
            if (Material == null)
            {
                Material = EngineManagers.ImplementationFactory.NewMaterial(MaterialImplementationType.Textured);
                ((ITexturedMaterial)Material).SetTexture(TextureResourcePath);
            }
            Material.Load(material => callback?.Invoke(this));
        }

        public AbstractEmitter DeepCopy()
        {
            var copy = (AbstractEmitter)MemberwiseClone();
            copy.Construct();
            return copy;
        }

        // Releases ReleaseQuantity particles at the position while the budget has room.
        public void Trigger(Vector3 position, int effectProxyIndex = 0)
        {
            if (!Initialised)
            {
                Initialise();
            }

            var colour = (uint)ReleaseColour.ToAbgr();
            for (int i = 0; i < ReleaseQuantity && ActiveParticlesCount < Budget; i++)
            {
                GenerateOffsetAndDirection(out var offset, out var direction);

                ref var particle = ref Particles[(ActiveIndex + ActiveParticlesCount) % Budget];
                particle = new Particle
                {
                    Position = position + offset,
                    Velocity = direction * ReleaseSpeed,
                    Scale = 1.0f,
                    BaseScale = ReleaseScale,
                    Colour = colour,
                    EffectProxyIndex = effectProxyIndex
                };
                ActiveParticlesCount++;
            }
        }

        public void Update(float elapsedSeconds)
        {
            for (int i = 0; i < ActiveParticlesCount; i++)
            {
                ref var particle = ref Particles[(ActiveIndex + i) % Budget];
                particle.Age += elapsedSeconds;
                particle.Position = particle.Position + particle.Velocity * elapsedSeconds;
            }

            while (ActiveParticlesCount > 0 && Particles[ActiveIndex].Age >= Term)
            {
                ActiveIndex = (ActiveIndex + 1) % Budget;
                ActiveParticlesCount--;
            }
        }

        // Where a new particle starts relative to the trigger position, and its unit direction.
        protected abstract void GenerateOffsetAndDirection(out Vector3 offset, out Vector3 direction);
    }
}
