// Stand-in for SharpDX 4 (not the real library): custom DirectWrite font collections. The loader interfaces
// keep real SharpDX's shape (no native callbacks here): FontCollection asks the collection loader for its
// files, reads each file's bytes through that file's FontFileLoader and stream, and takes the family name
// (name ID 1) from the font's 'name' table with StbTrueTypeSharp.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using StbTrueTypeSharp;

namespace SharpDX.DirectWrite
{
    public interface FontCollectionLoader
    {
        FontFileEnumerator CreateEnumeratorFromKey(Factory factory, DataPointer collectionKey);
    }

    public interface FontFileEnumerator
    {
        FontFile CurrentFontFile { get; }

        bool MoveNext();
    }

    public interface FontFileLoader
    {
        FontFileStream CreateStreamFromKey(DataPointer fontFileReferenceKey);
    }

    public interface FontFileStream
    {
        void ReadFileFragment(out IntPtr fragmentStart, long fileOffset, long fragmentSize, out IntPtr fragmentContext);

        void ReleaseFileFragment(IntPtr fragmentContext);

        long GetFileSize();
    }

    public class FontFile : ComObject
    {
        private readonly byte[] _key;
        private readonly FontFileLoader _loader;

        /// <summary>The key is copied, as DirectWrite does.</summary>
        public FontFile(Factory factory, IntPtr fontFileReferenceKey, int fontFileReferenceKeySize, FontFileLoader fontFileLoader)
        {
            factory.CheckRegistered(fontFileLoader);
            _key = GC.AllocateArray<byte>(fontFileReferenceKeySize, pinned: true);
            Marshal.Copy(fontFileReferenceKey, _key, 0, fontFileReferenceKeySize);
            _loader = fontFileLoader;
        }

        internal byte[] ReadAll()
        {
            var key = new DataPointer(_key.Length == 0 ? IntPtr.Zero : Marshal.UnsafeAddrOfPinnedArrayElement(_key, 0), _key.Length);
            var stream = _loader.CreateStreamFromKey(key);
            var size = stream.GetFileSize();
            // The whole file is read as one fragment while the collection is built, whereas
            // DirectWrite reads fragments of a file as it needs them.
            stream.ReadFileFragment(out var start, 0, size, out var context);
            var bytes = new byte[size];
            Marshal.Copy(start, bytes, 0, bytes.Length);
            stream.ReleaseFileFragment(context);
            (stream as IDisposable)?.Dispose();
            return bytes;
        }
    }

    public class FontCollection : ComObject
    {
        private readonly List<string> _familyNames = new List<string>();

        public FontCollection(Factory factory, FontCollectionLoader collectionLoader, DataPointer collectionKey)
        {
            factory.CheckRegistered(collectionLoader);
            var files = collectionLoader.CreateEnumeratorFromKey(factory, collectionKey);
            while (files.MoveNext())
            {
                var name = ReadFamilyName(files.CurrentFontFile.ReadAll());
                if (!FindFamilyName(name, out _))
                {
                    _familyNames.Add(name);
                }
            }
        }

        /// <summary>Case-insensitive, as DirectWrite; index is -1 when not found.</summary>
        public bool FindFamilyName(string familyName, out int index)
        {
            index = _familyNames.FindIndex(n => string.Equals(n, familyName, StringComparison.OrdinalIgnoreCase));
            return index >= 0;
        }

        private static unsafe string ReadFamilyName(byte[] font)
        {
            fixed (byte* data = font)
            {
                var info = new StbTrueType.stbtt_fontinfo();
                // Only the face at index 0 of a font collection file is read, whereas DirectWrite
                // adds every face the file holds.
                var offset = font.Length < 12 ? -1 : StbTrueType.stbtt_GetFontOffsetForIndex(data, 0);
                if (offset < 0 || StbTrueType.stbtt_InitFont(info, data, offset) == 0)
                {
                    throw new InvalidDataException("Not a TrueType/OpenType font file");
                }
                // (platform, encoding, language): Windows Unicode US English (UTF-16BE), then Macintosh Roman English.
                foreach (var (platform, encoding, language) in new[] { (3, 1, 0x409), (3, 0, 0x409), (1, 0, 0) })
                {
                    int length;
                    var name = StbTrueType.stbtt_GetFontNameString(info, &length, platform, encoding, language, 1);
                    if (name != null)
                    {
                        return (platform == 3 ? Encoding.BigEndianUnicode : Encoding.Latin1).GetString((byte*)name, length);
                    }
                }
                throw new InvalidDataException("The font file has no family name");
            }
        }
    }
}
