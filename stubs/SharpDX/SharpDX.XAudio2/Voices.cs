// Stand-in for SharpDX 4 (not the real library): XAudio2 voices. A source voice plays its queue by the clock:
// the first buffer lasts AudioBytes / AverageBytesPerSecond seconds (times LoopCount + 1; LoopInfinite never
// ends), and time passes only while the voice is started and the engine runs. When a buffer ends it leaves
// the queue and BufferEnd is raised (if the voice was created with callback events) on a timer thread.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using SharpDX.Multimedia;

namespace SharpDX.XAudio2
{
    public abstract class Voice : ComObject
    {
        protected Voice(XAudio2 device)
        {
            Device = device;
        }

        protected XAudio2 Device { get; }

        public float Volume { get; private set; } = 1f;

        /// <summary>Stand-in member: the last level matrix set (sourceChannels x destinationChannels values), or null.</summary>
        public float[] OutputMatrix { get; private set; }

        public void SetVolume(float volume)
        {
            Volume = volume;
        }

        public void SetOutputMatrix(int sourceChannels, int destinationChannels, float[] levelMatrix)
        {
            OutputMatrix = levelMatrix[..(sourceChannels * destinationChannels)];
        }

        public virtual void DestroyVoice()
        {
        }

        protected override void Dispose(bool disposing)
        {
            DestroyVoice();
            base.Dispose(disposing);
        }
    }

    /// <summary>The stand-in's audio device has stereo speakers (front left and right).</summary>
    public class MasteringVoice : Voice
    {
        public MasteringVoice(XAudio2 device, int inputChannels, int inputSampleRate) : base(device)
        {
        }

        public int ChannelMask => 3;
    }

    public class SourceVoice : Voice
    {
        private readonly object _lock = new object();
        private readonly List<AudioBuffer> _queue = new List<AudioBuffer>();
        private readonly WaveFormat _format;
        private readonly bool _callbacks;
        private Timer _timer;
        private int _generation;
        private bool _clockRunning;
        private long _resumedAt;
        private TimeSpan _played;

        public SourceVoice(XAudio2 device, WaveFormat sourceFormat, VoiceFlags flags, bool enableCallbackEvents) : base(device)
        {
            _format = sourceFormat;
            _callbacks = enableCallbackEvents;
            device.Add(this);
        }

        public event Action<IntPtr> BufferEnd;

        /// <summary>Stand-in member: true between Start and Stop.</summary>
        public bool IsRunning { get; private set; }

        /// <summary>Stand-in member: the buffers submitted and not yet ended or flushed, the playing one first.</summary>
        public AudioBuffer[] QueuedBuffers
        {
            get
            {
                lock (_lock)
                {
                    return _queue.ToArray();
                }
            }
        }

        public VoiceState State
        {
            get
            {
                lock (_lock)
                {
                    return new VoiceState { BuffersQueued = _queue.Count };
                }
            }
        }

        public void SubmitSourceBuffer(AudioBuffer buffer, uint[] decodedXMWAPacketInfo)
        {
            lock (_lock)
            {
                _queue.Add(buffer);
                Update();
            }
        }

        public void Start()
        {
            lock (_lock)
            {
                IsRunning = true;
                Update();
            }
        }

        public void Stop()
        {
            lock (_lock)
            {
                IsRunning = false;
                Update();
            }
        }

        /// <summary>Removes the queued buffers, all but the playing one while the voice is started; each removed buffer ends.</summary>
        public void FlushSourceBuffers()
        {
            AudioBuffer[] removed;
            lock (_lock)
            {
                var keep = IsRunning && _queue.Count > 0 ? 1 : 0;
                removed = _queue.GetRange(keep, _queue.Count - keep).ToArray();
                _queue.RemoveRange(keep, removed.Length);
                if (keep == 0)
                {
                    _played = TimeSpan.Zero;
                }
            }
            foreach (var buffer in removed)
            {
                RaiseBufferEnd(buffer);
            }
        }

        public override void DestroyVoice()
        {
            lock (_lock)
            {
                _queue.Clear();
                Update();
            }
            Device.Remove(this);
        }

        internal void EngineStateChanged()
        {
            lock (_lock)
            {
                Update();
            }
        }

        // Runs the clock exactly while the voice is started, the engine runs and a buffer is queued. Call under _lock.
        private void Update()
        {
            var shouldRun = IsRunning && Device.IsEngineRunning && _queue.Count > 0;
            if (_clockRunning && !shouldRun)
            {
                _played += Stopwatch.GetElapsedTime(_resumedAt);
                _clockRunning = false;
                CancelTimer();
            }
            else if (!_clockRunning && shouldRun)
            {
                _resumedAt = Stopwatch.GetTimestamp();
                _clockRunning = true;
                Schedule();
            }
        }

        private void Schedule()
        {
            CancelTimer();
            var current = _queue[0];
            if (current.LoopCount == AudioBuffer.LoopInfinite)
            {
                return;
            }
            var length = TimeSpan.FromSeconds((double)current.AudioBytes / _format.AverageBytesPerSecond * (current.LoopCount + 1));
            var remaining = length - _played - Stopwatch.GetElapsedTime(_resumedAt);
            var generation = _generation;
            _timer = new Timer(_ => OnBufferDone(generation), null, remaining < TimeSpan.Zero ? TimeSpan.Zero : remaining, Timeout.InfiniteTimeSpan);
        }

        private void CancelTimer()
        {
            _generation++;
            _timer?.Dispose();
            _timer = null;
        }

        private void OnBufferDone(int generation)
        {
            AudioBuffer ended;
            lock (_lock)
            {
                if (generation != _generation)
                {
                    return;
                }
                ended = _queue[0];
                _queue.RemoveAt(0);
                _played = TimeSpan.Zero;
                _resumedAt = Stopwatch.GetTimestamp();
                if (_queue.Count > 0)
                {
                    Schedule();
                }
                else
                {
                    _clockRunning = false;
                    CancelTimer();
                }
            }
            RaiseBufferEnd(ended);
        }

        private void RaiseBufferEnd(AudioBuffer buffer)
        {
            if (_callbacks)
            {
                BufferEnd?.Invoke(buffer.Context);
            }
        }
    }
}
