/*
 * Plays one sound resource through XAudio2. A new source voice is created for each play, and all
 * live voices are kept in _voiceList, which _lock guards. Loading happens in two steps:
 * OrganizeSoundEffect requests the resource when the base raises SoundInitialized.
 * ResourceComplete then fills the streams, sets _ready and replays any Play calls that were
 * queued. Stop, pause, resume, volume, pan and loop changes are applied to every voice in the
 * list. Voices that can end report BufferEnd, which schedules cleanup of drained voices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Torrarex.GameEngine.Core;
using Torrarex.GameEngine.Resources;
using Torrarex.GameEngine.Sounds;
using Torrarex.SharpDXEngine.Rendering.Vertices;
using Torrarex.Win10.Core.Resources;
using Torrarex.Win10.Core.Storage.Obsolete;
using Torrarex.Win10.Core.Utils;

using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.Multimedia;
using SharpDX.XAudio2;

namespace Torrarex.SharpDXEngine.Sounds
{
    public class XAudio2Sound : Sound
    {
        public override float Pan
        {
            set
            {
                var pan = ValidatePan(value);
                // The comparison happens after clamping, so setting 3 while Pan is already 1
                // changes nothing.
                if(Pan == pan)
                {
                    return;
                }

                base.Pan = pan;

                // _panningSupported is only computed in Play, so before the first play only the
                // stored value changes. Mono sources are never panned here.
                if(!_ready || !_panningSupported || _stream.Format.Channels < 2)
                {
                    return;
                }

                SetupPanMatrix(Pan);

                lock(_lock)
                {
                    var i = 0;
                    var max = _voiceList.Count;

                    while(i < max)
                    {
                        if(_voiceList[i] != null)
                        {
                            _voiceList[i].SetOutputMatrix(_stream.Format.Channels, Manager.NumChannels, _panMatrix);
                        }

                        ++i;
                    }
                }
            }
        }

        public override bool Looping
        {
            set
            {
                if(Looping == value)
                {
                    return;
                }

                base.Looping = value;

                if(Looping)
                {
                    MultiInstancePlay = false;
                }

                // Before the resource or the engine is ready, only the flag is stored; the next
                // Play reads it into the buffer's loop count.
                if(!_ready || !Manager.IsReady)
                {
                    return;
                }

                OrganizeSetLoop();
            }
        }

        /// <summary>
        /// Guards _voiceList against callers and the cleanup tasks that VoiceEnd starts.
        /// </summary>
        private object _lock = new object();

        private SoundStream _stream;
        private DataStream _dataStream;

        /// <summary>
        /// Set only by ResourceComplete; until then, most operations return early and Play calls
        /// are queued.
        /// </summary>
        private bool _ready = false;

        /// <summary>
        /// Selects the pan layout; it stays 3 when the manager has no mastering voice.
        /// </summary>
        private int _channelMask = 3;
        private bool _panningSupported = false;
        /// <summary>
        /// One entry per started instance. It is created in ResourceComplete, so it is null before
        /// the resource loads.
        /// </summary>
        private List<SourceVoice> _voiceList;

        /// <summary>
        /// Eight levels, enough for the 7.1 case, which writes index 7.
        /// </summary>
        private float[] _panMatrix;

        /// <summary>
        /// Collects Play calls made before loading finished.
        /// </summary>
        private event EventHandler<EventArgs> SoundResourceReady;

        public XAudio2Sound(string name, string group, string sourceResPath) : base(name, group, sourceResPath)
        {
            // OrganizeSoundEffect unsubscribes itself, so loading starts only on the first
            // SoundInitialized.
            SoundInitialized += OrganizeSoundEffect;
        }

        public XAudio2Sound(string name, string sourceResPath) : base(name, SoundManager.DefaulSoundGroup, sourceResPath)
        {
            SoundInitialized += OrganizeSoundEffect;
        }

        public override void PrepareForReset()
        {
            // Destroys the voices without calling base.Stop, so State stays Playing for
            // FinalizeReset to check.
            OrganizeStop();
        }

        public override void FinalizeReset()
        {
            // Only looping sounds are restarted; a one-shot sound cut off by the reset is not
            // replayed.
            if(Looping && State == SoundState.Playing)
            {
                Play();
            }
        }

        private void Play(object sender, EventArgs args)
        {
            Play();
        }

        public sealed override void Play()
        {
            // Each early call adds one subscription, and State does not change until the replay.
            if(!_ready)
            {
                //Wait for sound to be ready an then process the call
                SoundResourceReady += Play;
                return;
            }

            // A limit of 0 means no cap. For example, with a limit of 3 and three live voices, the
            // call is dropped.
            if(MultiInstancePlay && MultiInstancePlayLimit != 0)
            {
                if(_voiceList.Count >= MultiInstancePlayLimit)
                {
                    return;
                }
            }

            var audioManager = (XAudio2SoundManager)Manager;
            if(!audioManager.IsStarted)
            {
                audioManager.StartEngine();
            }

            if(audioManager.IsReady)
            {
                // All voices share one data stream, so it is rewound before each new buffer reads
                // it.
                _dataStream.Position = 0;

                // The whole stream becomes one buffer; LoopCount is infinite for looping sounds
                // and 0 (play once) otherwise.
                var buffer = new AudioBuffer { Stream = _dataStream, LoopCount = Looping ? AudioBuffer.LoopInfinite : 0, AudioBytes = (int)_stream.Length, Flags = BufferFlags.EndOfStream };
                var flags = VoiceFlags.NoPitch;

                // The last argument, true only for non-looping voices, enables the voice's
                // callback events.
                var voice = new SourceVoice(audioManager.Device, _stream.Format, flags, !Looping);
                voice.SubmitSourceBuffer(buffer, null);

                // A looping voice is watched only when multi-instance play is on; other looping
                // voices live until OrganizeStop.
                if(!Looping || MultiInstancePlay)
                {
                    voice.BufferEnd += VoiceEnd;
                }

                lock(_lock)
                {
                    _voiceList.Add(voice);
                }

                // Output with more than two channels disables panning for this play and for later
                // pan changes.
                _panningSupported = Manager.NumChannels <= 2;

                // A pan within ±0.01 counts as centered, so the voice keeps its default output
                // matrix.
                if(_stream.Format.Channels > 1 && _panningSupported && Math.Abs(Pan) > 0.01f)
                {
                    SetupPanMatrix(ValidatePan(Pan));
                    voice.SetOutputMatrix(_stream.Format.Channels, Manager.NumChannels, _panMatrix);
                }

                voice.SetVolume(FinalVolume);
                voice.Start();
            }

            base.Play();
        }

        public sealed override void Stop()
        {
            if(!_ready)
            {
                return;
            }

            if(Manager == null)
            {
                _ready = false;
                return;
            }

            // State is still updated by base.Stop even when the voices could not be reached.
            if(Manager.IsReady)
            {
                OrganizeStop();
            }

            base.Stop();
        }

        public sealed override void Pause()
        {
            if(!_ready || !Manager.IsReady)
            {
                return;
            }

            // Stopping an XAudio2 source voice keeps its buffer position, so Resume's Start
            // continues from where it paused.
            OrganizePause(true);

            base.Pause();
        }

        public sealed override void Resume()
        {
            if(!_ready || !Manager.IsReady)
            {
                return;
            }

            OrganizePause(false);

            base.Resume();
        }

        protected sealed override void SetFinalVolume(float globalVolume, float groupVolume, float volume)
        {
            var previousFinalVolume = FinalVolume;

            base.SetFinalVolume(globalVolume, groupVolume, volume);

            if(previousFinalVolume == FinalVolume)
            {
                return;
            }

            // The base still stores the new level, and Play applies it to voices created later.
            if(!_ready || !Manager.IsReady)
            {
                return;
            }

            OrganizeSetVolume(FinalVolume);
        }

        protected override void DisposeManagedResources()
        {
            SoundResourceReady -= Play;
            SoundInitialized -= OrganizeSoundEffect;     

            base.DisposeManagedResources();

            _lock = null;

            _voiceList = null;

            _panMatrix = null;
            _dataStream = null;
            _stream = null;            
        }

        protected static float ValidateVolume(float volume)
        {
            if(volume > 1.0f)
            {
                return 1.0f;
            }

            if(volume < 0.0f)
            {
                return 0.0f;
            }

            return volume;
        }

        protected static float ValidatePan(float pan)
        {
            if(pan < -1.0f)
            {
                return -1.0f;
            }

            if(pan > 1.0f)
            {
                return 1.0f;
            }

            return pan;
        }

        /// <summary>
        /// Maps pan to linear gains. For example, -1 gives left 1 and right 0, 0.5 gives left 0.25
        /// and right 0.75, and any pan within ±0.01 gives both 1. The output channel mask decides
        /// which matrix entries receive the gains; masks not listed leave the matrix unchanged.
        /// </summary>
        private void SetupPanMatrix(float pan)
        {
            var left = 0.5f - pan * 0.5f;
            var right = 0.5f + pan * 0.5f;
            if(Math.Abs(pan) <= 0.01f)
            {
                left = right = 1.0f;
            }

            switch(_channelMask)
            {
                case 4: //mono
                    _panMatrix[0] = 1.0f;
                    break;

                case 3: //stereo
                case 11: //2.1
                case 263: //4.0 surround
                    _panMatrix[0] = left;
                    _panMatrix[3] = right;
                    break;

                case 51: //quad
                    _panMatrix[0] = _panMatrix[2] = left;
                    _panMatrix[1] = _panMatrix[3] = right;
                    break;

                case 59: //4.1
                    _panMatrix[0] = _panMatrix[3] = left;
                    _panMatrix[1] = _panMatrix[4] = right;
                    break;

                case 63: //5.1
                case 255: //7.1 wide
                case 1551: //5.1 side
                    _panMatrix[0] = _panMatrix[4] = left;
                    _panMatrix[3] = _panMatrix[5] = right;
                    break;

                case 1599: //7.1 surround
                    _panMatrix[0] = _panMatrix[4] = _panMatrix[6] = left;
                    _panMatrix[1] = _panMatrix[5] = _panMatrix[7] = right;
                    break;
            }
        }

        /// <summary>
        /// Requests the resource with ResourceComplete as the callback, records the master voice's
        /// channel mask for SetupPanMatrix, and allocates a zeroed eight-entry matrix.
        /// </summary>
        private void OrganizeSoundEffect(object sender, EventArgs args)
        {
            EngineManagers.Resources.CreateResource(ResourcePath, FileSource.Download, ResourceComplete);            

            var masterVoice = ((XAudio2SoundManager)Manager).MasterVoice;
            if(masterVoice != null)
            {
                _channelMask = masterVoice.ChannelMask;
            }
            _panMatrix = Enumerable.Repeat(0.0f, 8).ToArray();

            SoundInitialized -= OrganizeSoundEffect;
        }

        private async void ResourceComplete(string resourceFile, ResourceHandle resourceHandler)
        {
            _voiceList = new List<SourceVoice>();

            var soundResourcePackage = resourceHandler.Read<SoundResourcePackage>();
            await soundResourcePackage.Initialize(SoundPlayerType.XAudio2);

            _stream = soundResourcePackage.SoundStream;
            _dataStream = soundResourcePackage.DataStream;
            // _ready is set before the event fires, so the replayed Play calls create voices
            // instead of queuing again.
            _ready = true;

            SoundResourceReady.SafeInvoke(this);

            SoundResourceReady -= Play;
        }

        /// <summary>
        /// Moves the cleanup, which stops and destroys voices, out of the XAudio2 callback and onto
        /// a new task.
        /// </summary>
        private void VoiceEnd(IntPtr ptr)
        {
            Task.Factory.StartNew(OrganizeMultiInstancePlaying);
        }

        private void OrganizeStop()
        {
            lock(_lock)
            {
                var i = 0;
                var max = _voiceList.Count;
                while(i < max)
                {
                    if(_voiceList[i] != null && !_voiceList[i].IsDisposed)
                    {
                        // BufferEnd is detached first, so stopping and flushing cannot schedule
                        // cleanup for a voice that is being destroyed.
                        _voiceList[i].BufferEnd -= VoiceEnd;
                        _voiceList[i].Stop();
                        _voiceList[i].FlushSourceBuffers();
                        _voiceList[i].DestroyVoice();
                        _voiceList[i].Dispose();
                    }

                    ++i;
                }

                _voiceList.Clear();
            }
        }

        /// <summary>
        /// Expects every entry to be non-null; true stops each voice and false starts it again.
        /// </summary>
        private void OrganizePause(bool pause)
        {
            lock(_lock)
            {
                var i = 0;
                var max = _voiceList.Count;

                while(i < max)
                {
                    if(pause)
                    {
                        _voiceList[i].Stop();
                    }
                    else
                    {
                        _voiceList[i].Start();
                    }

                    ++i;
                }
            }
        }

        private void OrganizeSetVolume(float volume)
        {
            lock(_lock)
            {
                var i = 0;
                var max = _voiceList.Count;
                while(i < max)
                {
                    if(_voiceList[i] != null)
                    {
                        _voiceList[i].SetVolume(volume);
                    }

                    ++i;
                }
            }
        }

        /// <summary>
        /// A null or empty list means nothing is playing, so only the flag changes.
        /// </summary>
        private void OrganizeSetLoop()
        {
            if(_voiceList == null)
            {
                return;
            }

            if(_voiceList.Count <= 0)
            {
                return;
            }

            // Restarts from the beginning as a single voice so the new loop count takes effect.
            OrganizeStop();
            Play();
        }

        /// <summary>
        /// Works in two passes so the list is not changed while it is indexed: the first pass
        /// collects null entries and voices with no queued buffers, and the second destroys and
        /// removes them. For example, with three voices of which two are drained, two voices are
        /// destroyed and MultiInstanceStop runs twice.
        /// </summary>
        private void OrganizeMultiInstancePlaying()
        {
            lock(_lock)
            {
                var finishedVoices = new List<SourceVoice>();

                var i = 0;
                var max = _voiceList.Count;

                while(i < max)
                {
                    if(_voiceList[i] == null)
                    {
                        finishedVoices.Add(_voiceList[i]);
                        ++i;
                        continue;
                    }

                    if(_voiceList[i].State.BuffersQueued == 0)
                    {
                        finishedVoices.Add(_voiceList[i]);
                    }

                    ++i;
                }

                i = 0;
                max = finishedVoices.Count;

                while(i < max)
                {
                    if(finishedVoices[i] != null)
                    {
                        finishedVoices[i].BufferEnd -= VoiceEnd;
                        finishedVoices[i].Stop();
                        finishedVoices[i].FlushSourceBuffers();
                        finishedVoices[i].DestroyVoice();
                        finishedVoices[i].Dispose();
                    }

                    _voiceList.Remove(finishedVoices[i]);

                    MultiInstanceStop();

                    ++i;
                }

                // With no voices left, the sound stops through base.Stop, skipping OrganizeStop,
                // and leaves the active list.
                if(_voiceList.Count <= 0)
                {
                    base.Stop();
                    RemoveFromActiveListInternal();
                }
            }
        }
    }
}
