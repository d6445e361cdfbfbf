namespace Torrarex.GameEngine.Core
{
    /// <summary>
    /// Where the game loop runs: on the UI thread, one frame per CompositionTarget.Rendering,
    /// or on its own background thread at about 60 frames per second.
    /// </summary>
    public enum EngineThreadLocation
    {
        MainThread,
        BackgroundThread
    }
}
