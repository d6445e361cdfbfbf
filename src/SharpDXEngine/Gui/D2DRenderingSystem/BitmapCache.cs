/*
 * Keeps Direct2D bitmaps keyed by texture id and disposes all of them together on Dispose.
 * GetCachedBitmap returns null on a miss, so a caller creates the bitmap and passes it through
 * Add, which returns it. Add replaces any bitmap already stored under that id.
 */
using System;
using System.Collections.Generic;
using Bitmap1 = SharpDX.Direct2D1.Bitmap1;

namespace Torrarex.SharpDXEngine.Gui.D2DRenderingSystem
{
    /// <summary>
    /// The Direct2D bitmaps made over texture resources, by texture package id. The cache owns them.
    /// </summary>
    internal class BitmapCache : IDisposable
    {
        private readonly Dictionary<int, Bitmap1> _bitmaps = new Dictionary<int, Bitmap1>();

        public Bitmap1 GetCachedBitmap(int textureId)
        {
            _bitmaps.TryGetValue(textureId, out Bitmap1 bitmap);
            return bitmap;
        }

        public Bitmap1 Add(int textureId, Bitmap1 bitmap)
        {
            _bitmaps[textureId] = bitmap;
            return bitmap;
        }

        public void Dispose()
        {
            foreach (var bitmap in _bitmaps.Values)
            {
                bitmap.Dispose();
            }

            _bitmaps.Clear();
        }
    }
}
