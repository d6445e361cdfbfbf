namespace Torrarex.GameEngine.Rendering.Text
{
    // A backend's text writer service (DirectWriteTextWriterManager on SharpDX); the engine calls none of it.
    public interface ITextWriterManager
    {
    }
}
