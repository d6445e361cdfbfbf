namespace Torrarex.GameEngine.Core
{
    /// <summary>
    /// App suspension: the game calls Suspend when Application Suspending completes and Resume on Resuming.
    /// </summary>
    public static class Lifecycle
    {
        public static bool IsSuspended { get; private set; }

        public static void Suspend()
        {
            IsSuspended = true;
        }

        public static void Resume()
        {
            IsSuspended = false;
        }
    }
}
