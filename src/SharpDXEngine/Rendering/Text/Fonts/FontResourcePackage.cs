/*
 * Serves one in-memory font file to DirectWrite as a custom font collection. The constructor
 * copies the bytes into a pinned array, registers the object as both file loader and collection
 * loader, and then creates the collection. DirectWrite asks it for an enumerator that yields a
 * single font file, whose stream is this same object, and reads fragments as pointers straight
 * into the array. Dispose releases the collection and unregisters both loaders, and does nothing
 * on a second call.
 */
using System;
using System.Runtime.InteropServices;
using SharpDX;
using SharpDX.DirectWrite;

namespace Torrarex.SharpDXEngine.Rendering.Text.Fonts
{
    /// <summary>
    /// One font file loaded as a DirectWrite custom font collection. The package is its own collection loader,
    /// file loader and file stream: the collection holds one file, whose bytes stay pinned while the package lives.
    /// </summary>
    public class FontResourcePackage : FontCollectionLoader, FontFileLoader, FontFileStream, IDisposable
    {
        private readonly Factory _factory;
        private readonly byte[] _fontData;

        public FontCollection FontCollection { get; private set; }

        public FontResourcePackage(Factory factory, byte[] fontData)
        {
            _factory = factory;
            // The array is pinned so that the addresses returned by ReadFileFragment stay valid
            // while the package lives.
            _fontData = GC.AllocateArray<byte>(fontData.Length, pinned: true);
            fontData.CopyTo(_fontData, 0);

            // Both loaders are registered before the FontCollection constructor, which calls back
            // into them.
            _factory.RegisterFontFileLoader(this);
            _factory.RegisterFontCollectionLoader(this);
            FontCollection = new FontCollection(_factory, this, new DataPointer(IntPtr.Zero, 0));
        }

        public unsafe FontFileEnumerator CreateEnumeratorFromKey(Factory factory, DataPointer collectionKey)
        {
            int fileKey = 0;
            return new SingleFileEnumerator(new FontFile(factory, (IntPtr)(&fileKey), sizeof(int), this));
        }

        public FontFileStream CreateStreamFromKey(DataPointer fontFileReferenceKey)
        {
            // There is only one file, so every key gets this same stream.
            return this;
        }

        public void ReadFileFragment(out IntPtr fragmentStart, long fileOffset, long fragmentSize, out IntPtr fragmentContext)
        {
            // The fragment starts at fileOffset inside the array; offset 12 gives the address of
            // byte 12, and no bytes are copied.
            fragmentStart = Marshal.UnsafeAddrOfPinnedArrayElement(_fontData, (int)fileOffset);
            fragmentContext = IntPtr.Zero;
        }

        public void ReleaseFileFragment(IntPtr fragmentContext)
        {
            // Fragments point into the pinned array, which lives as long as the package.
        }

        public long GetFileSize()
        {
            return _fontData.Length;
        }

        public void Dispose()
        {
            // A null collection marks the package as already disposed.
            if (FontCollection == null)
            {
                return;
            }

            FontCollection.Dispose();
            FontCollection = null;
            // The loaders are unregistered in the reverse order of their registration.
            _factory.UnregisterFontCollectionLoader(this);
            _factory.UnregisterFontFileLoader(this);
        }

        private class SingleFileEnumerator : FontFileEnumerator
        {
            private readonly FontFile _file;
            private bool _moved;

            public SingleFileEnumerator(FontFile file)
            {
                _file = file;
            }

            /// <summary>
            /// This stays null until MoveNext has been called once.
            /// </summary>
            public FontFile CurrentFontFile => _moved ? _file : null;

            public bool MoveNext()
            {
                // The first call returns true and every later call returns false, so the
                // collection sees exactly one file.
                if (_moved)
                {
                    return false;
                }

                _moved = true;
                return true;
            }
        }
    }
}
