using Torrarex.GameEngine.Core;
using Torrarex.GameEngine.Maths;
using Torrarex.GameEngine.Rendering;

namespace Torrarex.GameEngine.Scenes.Nodes
{
    /// <summary>
    /// Leaves a trail where it moves: each update it ages the points of its ITrailRenderer (Trail2D/Trail3D)
    /// and adds its world position as the newest point (when it moved). The strip is widened along Cross(TrailUp, motion).
    /// </summary>
    public class TrailNode : SceneNode
    {
        // Seconds a point lives.
        public float TrailLifetime { get; set; } = 1f;

        public Vector3 TrailUp => Vector3.UnitZ;

        public override void Update(GameTime time)
        {
            if (!(Renderer is ITrailRenderer trail))
            {
                return;
            }

            var points = trail.TrailPoints;
            float step = (float)time.ElapsedGameTime.TotalSeconds / TrailLifetime;
            for (var node = points.First; node != null;)
            {
                var next = node.Next;
                var point = node.Value;
                point.Life += step;
                point.EasedLife = point.Life * point.Life;
                if (point.Life >= 1f)
                {
                    points.Remove(node);
                }
                node = next;
            }
            IsDirty = true;

            Vector3 position = ToGlobal(Vector3.Zero);
            Vector3 forward = Vector3.UnitX;
            if (points.First != null)
            {
                Vector3 motion = position - points.First.Value.Point;
                if (motion.LengthSquared() < 1e-8f)
                {
                    return;
                }
                forward = Vector3.Normalize(motion);
            }

            while (points.Count >= trail.MaxTrailPoints)
            {
                points.RemoveLast();
            }
            points.AddFirst(new TrailPoint { Point = position, Up = TrailUp, Forward = forward });
        }

        // The points are in world space already.
        protected override Matrix GetRendererTransform()
        {
            return Matrix.Identity;
        }
    }
}
