// Stand-in for SharpDX 4 (not the real library): SharpDX.Multimedia. SoundStream reads a RIFF WAVE file
// for real (fmt and data chunks; other chunks are skipped) and keeps the sample data.
using System;
using System.IO;
using System.Text;

namespace SharpDX.Multimedia
{
    public class WaveFormat
    {
        internal WaveFormat(int channels, int averageBytesPerSecond)
        {
            Channels = channels;
            AverageBytesPerSecond = averageBytesPerSecond;
        }

        public int Channels { get; }

        public int AverageBytesPerSecond { get; }
    }

    /// <summary>The format and sample data of a RIFF WAVE file.</summary>
    public class SoundStream : DisposeBase
    {
        private readonly byte[] _data;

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
                    reader.ReadInt16();
                    int channels = reader.ReadInt16();
                    reader.ReadInt32();
                    Format = new WaveFormat(channels, reader.ReadInt32());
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

        /// <summary>The data chunk's size in bytes.</summary>
        public long Length => _data.Length;

        /// <summary>Copies the sample data into a new DataStream.</summary>
        public DataStream ToDataStream()
        {
            var stream = new DataStream(_data.Length);
            stream.WriteRange(_data, 0, _data.Length);
            stream.Position = 0;
            return stream;
        }

        private static string ReadId(BinaryReader reader) => Encoding.ASCII.GetString(reader.ReadBytes(4));
    }
}
