/*
 * Supplies a zero offset and a random unit direction, so particles burst out evenly in all
 * directions from the trigger point.
 */
using System;
using Torrarex.GameEngine.Maths;

namespace Torrarex.GameEngine.Particles.Mercury.Emitters
{
    /// <summary>
    /// Releases particles from the trigger point in random directions.
    /// </summary>
    public class PointEmitter : AbstractEmitter
    {
        protected override void GenerateOffsetAndDirection(out Vector3 offset, out Vector3 direction)
        {
            // Taking z uniform in -1..1 and the angle uniform spreads directions evenly over the
            // unit sphere; r keeps each vector at length 1.
            var z = (float)(Random.NextDouble() * 2.0 - 1.0);
            var angle = Random.NextDouble() * 2.0 * Math.PI;
            var r = (float)Math.Sqrt(1.0 - z * z);

            offset = Vector3.Zero;
            direction = new Vector3(r * (float)Math.Cos(angle), r * (float)Math.Sin(angle), z);
        }
    }
}
