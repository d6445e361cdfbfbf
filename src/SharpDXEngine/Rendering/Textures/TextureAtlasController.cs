using System;
using Torrarex.GameEngine.Maths;

namespace Torrarex.SharpDXEngine.Rendering.Textures
{
    /// <summary>
    /// Holds an atlas and the frame shown from it; a game animates a material by setting Frame.
    /// </summary>
    public class TextureAtlasController
    {
        private int _frame;

        public event EventHandler<EventArgs> FrameChanged;

        public ITextureAtlasData Data { get; private set; }

        /// <summary>
        /// Index of the current frame; it wraps around the atlas' frame count.
        /// </summary>
        public int Frame
        {
            get { return _frame; }
            set
            {
                // Setting the same index again raises no FrameChanged.
                if (_frame == value)
                    return;
                _frame = value;
                FrameChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public TextureAtlasController()
        {
        }

        public TextureAtlasController(ITextureAtlasData data)
        {
            Data = data;
        }

        public void Initialize(ITextureAtlasData data)
        {
            Data = data;
            // Unlike the constructor, Initialize always raises FrameChanged, so listeners re-read
            // the frame for the new atlas.
            FrameChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Writes the current frame, in texture pixels; leaves rect as it is while the atlas has no frames.
        /// </summary>
        public void GetFrameRect(ref Rectangle rect)
        {
            if (Data == null || Data.FrameCount == 0)
                return;
            // The double modulo also maps negative indices into range. For example, with 5 frames,
            // -1 gives (-1 % 5 + 5) % 5 = 4, and 7 gives 2.
            rect = Data.GetFrame((_frame % Data.FrameCount + Data.FrameCount) % Data.FrameCount);
        }
    }
}
