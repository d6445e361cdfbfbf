/*
 * Owns the XAudio2 engine object and its mastering voice. InitializeDevices builds both, derives
 * NumChannels from the mastering voice's channel mask, and sets IsReady only if that succeeds.
 * StartEngine and StopEngine toggle processing behind the IsStarted flag, and a critical error
 * clears that flag before the base handles it. CreateSound chooses the sound class from the player
 * type.
 */
using System;

using Windows.UI.Xaml.Controls;

using Torrarex.GameEngine.Sounds;

using SharpDX.XAudio2;

namespace Torrarex.SharpDXEngine.Sounds
{
    public class XAudio2SoundManager : SoundManager
    {
        public Panel SoundsContainer
        {
            get;
            private set;
        }

        public XAudio2 Device
        {
            get;
            private set;
        }

        public MasteringVoice MasterVoice
        {
            get;
            private set;
        }

        public bool IsStarted
        {
            get;
            private set;
        }

        public int NumGlitches
        {
            get
            {
                // Needs Device, so it can only be read between InitializeDevices and
                // UninitializeDevices.
                return Device.PerformanceData.GlitchesSinceEngineStarted;
            }
        }

        public XAudio2SoundManager(int sampleRate) : base(sampleRate)
        {
        }

        protected override void InitializeDevices()
        {
            Device = new XAudio2(XAudio2Flags.None, ProcessorSpecifier.AnyProcessor);
            Device.CriticalError += HandleCriticalErrorEvent;
            try
            {
                // An input channel count of 0 asks XAudio2 for its default; the sample rate comes
                // from the base's SampleRate.
                MasterVoice = new MasteringVoice(Device, 0, SampleRate);

                var channelMask = MasterVoice.ChannelMask;
                NumChannels = 0;
                // Counts the set bits, since x & (x - 1) clears the lowest one. For example, mask
                // 3 (binary 11) takes two turns, giving 2 channels.
                while(channelMask > 0)
                {
                    channelMask &= channelMask - 1;
                    NumChannels++;                    
                }

                IsReady = true;
            }
            catch(Exception)
            {               
                // On failure the device stays created but IsReady is false, which
                // XAudio2Sound.Play checks before making voices.
                IsReady = false;
            }
        }

        protected override void UninitializeDevices()
        {
            // The mastering voice is released before the device that created it.
            if(MasterVoice != null)
            {
                MasterVoice.Dispose();
                MasterVoice = null;
            }

            if(Device != null)
            {
                Device.CriticalError -= HandleCriticalErrorEvent;
                Device.StopEngine();                
                Device.Dispose();
                Device = null;
            }

            IsStarted = false;

            IsReady = false;
        }

        private void HandleCriticalErrorEvent(object sender, ErrorEventArgs e)
        {
            IsStarted = false;
            HandleCriticalError();
        }

        public override void StopEngine()
        {
            if(!IsStarted)
            {
                return;
            }

            IsStarted = false;
            Device.StopEngine();
        }

        public override void StartEngine()
        {
            if(IsStarted)
            {
                return;
            }

            // The guard makes repeated calls harmless; XAudio2Sound.Play calls this on every play.
            IsStarted = true;
            Device.StartEngine();
        }

        protected override ISound CreateSound(SoundPlayerType type, string name, string group, string sourceResPath)
        {
            switch(type)
            {
                case SoundPlayerType.XAudio2:
                    return new XAudio2Sound(name, group, sourceResPath);

                case SoundPlayerType.MediaElement:

                    return new MediaElementSound(name, group, sourceResPath);

                default:
                    throw new Exception("Player type not supported");
            }
        }

        public void AttachSoundsContainer(Panel panel)
        {
            // Only the first panel is kept; later calls are ignored.
            if(SoundsContainer != null)
            {
                return;
            }

            SoundsContainer = panel;
        }

        protected override void DisposeInternal()
        {
            UninitializeDevices();
            base.DisposeInternal();
        }
    }
}
