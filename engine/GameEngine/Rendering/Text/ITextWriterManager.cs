namespace Torrarex.GameEngine.Rendering.Text
{
    // The text writer service the factory creates (DirectWriteTextWriterManager on SharpDX).
    public interface ITextWriterManager
    {
    }
}
