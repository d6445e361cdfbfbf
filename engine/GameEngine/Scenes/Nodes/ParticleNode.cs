using Torrarex.GameEngine.Core;
using Torrarex.GameEngine.Rendering;

namespace Torrarex.GameEngine.Scenes.Nodes
{
    /// <summary>
    /// Runs the particle effect of its IParticleEffectRenderer: each update it triggers the effect at the
    /// node's world position (while Emitting) and ages the particles by the elapsed time.
    /// </summary>
    public class ParticleNode : SceneNode
    {
        public bool Emitting { get; set; } = true;

        public override void Update(GameTime time)
        {
            var effect = (Renderer as IParticleEffectRenderer)?.ParticleEffect;
            if (effect == null)
            {
                return;
            }

            if (Emitting)
            {
                effect.Trigger(ToGlobal(Maths.Vector3.Zero));
            }
            effect.Update((float)time.ElapsedGameTime.TotalSeconds);
            IsDirty = true;
        }

        // Particles are emitted in world space and stay where they were released.
        protected override Maths.Matrix GetRendererTransform()
        {
            return Maths.Matrix.Identity;
        }
    }
}
