using Torrarex.GameEngine.Rendering.Text;

namespace Torrarex.SharpDXEngine.Rendering.Text
{
    /// <summary>
    /// The text writer service of the SharpDX backend. The core interface declares no members: text is drawn by
    /// the GUI text renderers (Sdx2DGuiTextRenderer, Sdx3DTextRenderer) through DirectWrite.
    /// </summary>
    public class DirectWriteTextWriterManager : ITextWriterManager
    {
    }
}
