// Stand-in for SharpDX 4 (not the real library): the XAudio2 engine, its enums and buffers. No sound
// reaches a speaker; the engine keeps its voices and their clocks (see Voices.cs).
using System;
using System.Collections.Generic;

namespace SharpDX.XAudio2
{
    public enum XAudio2Flags
    {
        None = 0,
    }

    public enum ProcessorSpecifier
    {
        AnyProcessor = -1,
    }

    [Flags]
    public enum VoiceFlags
    {
        NoPitch = 2,
    }

    [Flags]
    public enum BufferFlags
    {
        EndOfStream = 0x40,
    }

    public class ErrorEventArgs : EventArgs
    {
    }

    public struct PerformanceData
    {
        public int GlitchesSinceEngineStarted;
    }

    public struct VoiceState
    {
        public int BuffersQueued;
    }

    public class AudioBuffer
    {
        /// <summary>XAUDIO2_LOOP_INFINITE.</summary>
        public const int LoopInfinite = 255;

        public BufferFlags Flags;
        public int AudioBytes;
        public int LoopCount;
        public IntPtr Context;

        public DataStream Stream { get; set; }
    }

    public class XAudio2 : ComObject
    {
        private readonly List<SourceVoice> _voices = new List<SourceVoice>();

        public XAudio2(XAudio2Flags flags, ProcessorSpecifier processorSpecifier)
        {
            IsEngineRunning = true;
        }

        public event EventHandler<ErrorEventArgs> CriticalError;

        /// <summary>True between StartEngine and StopEngine (the engine starts running when created).</summary>
        internal bool IsEngineRunning { get; private set; }

        /// <summary>The stand-in never misses a deadline: no glitches.</summary>
        public PerformanceData PerformanceData => new PerformanceData();

        public void StartEngine() => SetRunning(true);

        public void StopEngine() => SetRunning(false);

        internal void Add(SourceVoice voice)
        {
            lock (_voices)
            {
                _voices.Add(voice);
            }
        }

        internal void Remove(SourceVoice voice)
        {
            lock (_voices)
            {
                _voices.Remove(voice);
            }
        }

        private void SetRunning(bool running)
        {
            IsEngineRunning = running;
            SourceVoice[] voices;
            lock (_voices)
            {
                voices = _voices.ToArray();
            }
            foreach (var voice in voices)
            {
                voice.EngineStateChanged();
            }
        }

        protected override void Dispose(bool disposing)
        {
            StopEngine();
            base.Dispose(disposing);
        }
    }
}
