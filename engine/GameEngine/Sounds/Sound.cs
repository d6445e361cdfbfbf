using System;

namespace Torrarex.GameEngine.Sounds
{
    /// <summary>
    /// A registered sound. The base keeps the settings, the state, the number of playing instances and the
    /// final volume (global x group x sound); players override Play/Stop/Pause/Resume and call the base.
    /// </summary>
    public abstract class Sound : ISound
    {
        private float _volume = 1.0f;

        protected Sound(string name, string group, string sourceResPath)
        {
            Name = name;
            Group = group;
            ResourcePath = sourceResPath;
            FinalVolume = 1.0f;
        }

        public string Name { get; }
        public string Group { get; }
        public string ResourcePath { get; }

        public SoundManager Manager { get; private set; }

        // Raised once the sound is bound to its manager; players start loading then.
        public event EventHandler<EventArgs> SoundInitialized;

        public SoundState State { get; private set; }

        public int PlayingInstances { get; private set; }

        public float Volume
        {
            get { return _volume; }
            set
            {
                _volume = value;
                UpdateFinalVolume();
            }
        }

        public virtual float Pan { get; set; }

        public virtual bool Looping { get; set; }

        public bool MultiInstancePlay { get; set; }

        // 0 means unlimited.
        public int MultiInstancePlayLimit { get; set; }

        public float FinalVolume { get; private set; }

        internal void Bind(SoundManager manager)
        {
            Manager = manager;
            UpdateFinalVolume();
            SoundInitialized?.Invoke(this, EventArgs.Empty);
        }

        internal void UpdateFinalVolume()
        {
            if (Manager != null)
            {
                SetFinalVolume(Manager.Volume, Manager.GetGroupVolume(Group), _volume);
            }
        }

        // The device is about to be torn down / has been re-created.
        public abstract void PrepareForReset();
        public abstract void FinalizeReset();

        public virtual void Play()
        {
            State = SoundState.Playing;
            PlayingInstances++;
        }

        public virtual void Stop()
        {
            State = SoundState.Stopped;
            PlayingInstances = 0;
        }

        public virtual void Pause()
        {
            if (State == SoundState.Playing)
            {
                State = SoundState.Paused;
            }
        }

        public virtual void Resume()
        {
            if (State == SoundState.Paused)
            {
                State = SoundState.Playing;
            }
        }

        protected virtual void SetFinalVolume(float globalVolume, float groupVolume, float volume)
        {
            FinalVolume = globalVolume * groupVolume * volume;
        }

        // One instance of a multi-instance play ended.
        protected void MultiInstanceStop()
        {
            if (PlayingInstances > 0)
            {
                PlayingInstances--;
            }
        }

        // Players call this when their last instance ends; the manager keeps no list of active sounds here.
        protected void RemoveFromActiveListInternal()
        {
        }

        public void Dispose()
        {
            DisposeManagedResources();
        }

        protected virtual void DisposeManagedResources()
        {
            Manager = null;
        }
    }
}
