namespace Torrarex.GameEngine.Core
{
    /// <summary>
    /// Where the game loop runs: on the UI thread, one frame per CompositionTarget.Rendering.
    /// </summary>
    public enum EngineThreadLocation
    {
        MainThread
    }
}
