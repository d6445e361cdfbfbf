// Stand-in for SharpDX 4 (not the real library): the XAudio2 engine, its enums and buffers. No sound
// reaches a speaker; the engine keeps its voices and their clocks (see Voices.cs).
using System;
using System.Collections.Generic;

namespace SharpDX.XAudio2
{
    public enum XAudio2Flags
    {
        None = 0,
        DebugEngine = 1,
    }

    public enum ProcessorSpecifier
    {
        AnyProcessor = -1,
        DefaultProcessor = 1,
    }

    [Flags]
    public enum VoiceFlags
    {
        None = 0,
        NoPitch = 2,
        NoSampleRateConversion = 4,
    }

    [Flags]
    public enum BufferFlags
    {
        None = 0,
        EndOfStream = 0x40,
    }

    public class ErrorEventArgs : EventArgs
    {
        public ErrorEventArgs(Result errorCode)
        {
            ErrorCode = errorCode;
        }

        public Result ErrorCode { get; }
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
        public int PlayBegin;
        public int PlayLength;
        public int LoopBegin;
        public int LoopLength;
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

        /// <summary>Stand-in member: true between StartEngine and StopEngine (the engine starts running when created).</summary>
        public bool IsEngineRunning { get; private set; }

        /// <summary>The stand-in never misses a deadline: no glitches.</summary>
        public PerformanceData PerformanceData => new PerformanceData();

        public void StartEngine()
        {
            IsEngineRunning = true;
            ForEachVoice(v => v.EngineStateChanged());
        }

        public void StopEngine()
        {
            IsEngineRunning = false;
            ForEachVoice(v => v.EngineStateChanged());
        }

        /// <summary>Stand-in member for what the audio device does when it fails (for example, is unplugged):
        /// the engine stops and CriticalError is raised with the given code.</summary>
        public void RaiseCriticalError(Result errorCode)
        {
            StopEngine();
            CriticalError?.Invoke(this, new ErrorEventArgs(errorCode));
        }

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

        private void ForEachVoice(Action<SourceVoice> action)
        {
            SourceVoice[] voices;
            lock (_voices)
            {
                voices = _voices.ToArray();
            }
            foreach (var voice in voices)
            {
                action(voice);
            }
        }

        protected override void Dispose(bool disposing)
        {
            StopEngine();
            base.Dispose(disposing);
        }
    }
}
