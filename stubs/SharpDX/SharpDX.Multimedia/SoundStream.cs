// Stand-in for SharpDX 4 (not the real library): SharpDX.Multimedia. SoundStream reads a RIFF WAVE file
// for real (fmt and data chunks; other chunks are skipped) and serves the sample data.
using System;
using System.IO;
using System.Text;

namespace SharpDX.Multimedia
{
    public enum WaveFormatEncoding : short
    {
        Pcm = 1,
        Adpcm = 2,
        IeeeFloat = 3,
        Extensible = unchecked((short)0xFFFE),
    }

    public class WaveFormat
    {
        public WaveFormat(int sampleRate, int bits, int channels)
            : this(WaveFormatEncoding.Pcm, sampleRate, bits, channels, sampleRate * channels * bits / 8, channels * bits / 8)
        {
        }

        internal WaveFormat(WaveFormatEncoding encoding, int sampleRate, int bits, int channels, int averageBytesPerSecond, int blockAlign)
        {
            Encoding = encoding;
            SampleRate = sampleRate;
            BitsPerSample = bits;
            Channels = channels;
            AverageBytesPerSecond = averageBytesPerSecond;
            BlockAlign = blockAlign;
        }

        public WaveFormatEncoding Encoding { get; }

        public int SampleRate { get; }

        public int BitsPerSample { get; }

        public int Channels { get; }

        public int AverageBytesPerSecond { get; }

        public int BlockAlign { get; }

        public override string ToString() => $"{Encoding}, {SampleRate} Hz, {BitsPerSample} bit, {Channels} channel(s)";
    }

    /// <summary>The sample data of a RIFF WAVE file as a read-only stream; Length is the data chunk's size.</summary>
    public class SoundStream : Stream
    {
        private readonly byte[] _data;
        private long _position;

        public SoundStream(Stream stream)
        {
            var reader = new BinaryReader(stream, Encoding.ASCII, true);
            if (ReadId(reader) != "RIFF")
            {
                throw new InvalidOperationException("Invalid file format: not a RIFF file");
            }
            reader.ReadInt32();
            if (ReadId(reader) != "WAVE")
            {
                throw new InvalidOperationException("Invalid file format: not a WAVE file");
            }

            while (_data == null && stream.Position + 8 <= stream.Length)
            {
                var id = ReadId(reader);
                var size = reader.ReadInt32();
                var next = stream.Position + size + (size & 1);
                if (id == "fmt ")
                {
                    var encoding = (WaveFormatEncoding)reader.ReadInt16();
                    int channels = reader.ReadInt16();
                    var sampleRate = reader.ReadInt32();
                    var averageBytesPerSecond = reader.ReadInt32();
                    int blockAlign = reader.ReadInt16();
                    int bits = reader.ReadInt16();
                    Format = new WaveFormat(encoding, sampleRate, bits, channels, averageBytesPerSecond, blockAlign);
                }
                else if (id == "data")
                {
                    _data = reader.ReadBytes(size);
                    if (_data.Length != size)
                    {
                        throw new InvalidOperationException("Invalid file format: the data chunk is cut short");
                    }
                }
                stream.Position = next;
            }

            if (Format == null || _data == null)
            {
                throw new InvalidOperationException("Invalid file format: missing " + (Format == null ? "fmt" : "data") + " chunk");
            }
        }

        public WaveFormat Format { get; }

        /// <summary>Copies the sample data into a new DataStream.</summary>
        public DataStream ToDataStream()
        {
            return DataStream.Create((byte[])_data.Clone(), true, true);
        }

        public override bool CanRead => true;

        public override bool CanSeek => true;

        public override bool CanWrite => false;

        public override long Length => _data.Length;

        public override long Position
        {
            get => _position;
            set => _position = Math.Clamp(value, 0, _data.Length);
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            var n = (int)Math.Min(count, _data.Length - _position);
            Array.Copy(_data, _position, buffer, offset, n);
            _position += n;
            return n;
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            Position = offset + (origin == SeekOrigin.Current ? _position : origin == SeekOrigin.End ? _data.Length : 0);
            return _position;
        }

        public override void Flush()
        {
        }

        public override void SetLength(long value) => throw new NotSupportedException("A SoundStream is read-only");

        public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException("A SoundStream is read-only");

        private static string ReadId(BinaryReader reader) => Encoding.ASCII.GetString(reader.ReadBytes(4));
    }
}
