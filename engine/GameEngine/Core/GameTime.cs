/*
 * Measures game time with a stopwatch that Update starts and Pause stops, so paused spans count
 * toward neither total nor elapsed time.
 */
using System;
using System.Diagnostics;

namespace Torrarex.GameEngine.Core
{
    /// <summary>
    /// Time of the running game; paused time does not count.
    /// </summary>
    public class GameTime
    {
        private readonly Stopwatch _clock = new Stopwatch();

        public TimeSpan TotalGameTime { get; private set; }

        public TimeSpan ElapsedGameTime { get; private set; }

        internal void Update()
        {
            // Start does nothing while the clock runs. After a pause it restarts the clock, so the
            // first frame's elapsed time leaves out the paused span.
            _clock.Start();
            var now = _clock.Elapsed;
            ElapsedGameTime = now - TotalGameTime;
            TotalGameTime = now;
        }

        internal void Pause()
        {
            _clock.Stop();
        }
    }
}
