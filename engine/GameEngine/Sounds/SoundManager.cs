/*
 * Keeps a name-keyed registry of sounds behind one lock, and the volume of each group.
 * RegisterSound asks the concrete manager's CreateSound for a player, stores it and binds it,
 * which computes its FinalVolume from the global, group and sound volumes. SetGroupVolume pushes a
 * new group volume to the sounds of that group. Disposal and HandleCriticalError work on a
 * snapshot of the registry; HandleCriticalError uses it to take every sound through a device
 * reset.
 */
using System.Collections.Generic;
using System.Linq;

namespace Torrarex.GameEngine.Sounds
{
    /// <summary>
    /// Registry of sounds by name (names are unique), each in a group with its own volume.
    /// Owns the volume cascade (global x group x sound).
    /// </summary>
    public abstract class SoundManager : ISoundManager
    {
        public const string DefaulSoundGroup = "Default";

        private readonly object _lock = new object();
        private readonly Dictionary<string, Sound> _sounds = new Dictionary<string, Sound>();
        private readonly Dictionary<string, float> _groupVolumes = new Dictionary<string, float>();

        protected SoundManager(int sampleRate)
        {
            SampleRate = sampleRate;
            // InitializeDevices runs from the base constructor, before any derived constructor
            // body has run.
            InitializeDevices();
        }

        public int SampleRate { get; }

        public int NumChannels { get; protected set; }

        public bool IsReady { get; protected set; }

        // The global volume; no caller changes it.
        public float Volume => 1.0f;

        protected abstract void InitializeDevices();

        protected abstract void UninitializeDevices();

        public abstract void StartEngine();

        public abstract void StopEngine();

        protected abstract ISound CreateSound(SoundPlayerType type, string name, string group, string sourceResPath);

        // The audio device failed: re-create it and let the sounds restore what was playing.
        protected void HandleCriticalError()
        {
            // The snapshot is taken once, so the same sounds get PrepareForReset before the device
            // is torn down and FinalizeReset after it is re-created, in that order.
            var sounds = Sounds();
            foreach (var sound in sounds)
            {
                sound.PrepareForReset();
            }
            UninitializeDevices();
            InitializeDevices();
            foreach (var sound in sounds)
            {
                sound.FinalizeReset();
            }
        }

        public void RegisterSound(string name, string group, string resPath, SoundPlayerType playerType)
        {
            // Registering a name again replaces the old sound, which is stopped and disposed
            // first.
            UnregisterSound(name);
            var sound = (Sound)CreateSound(playerType, name, group, resPath);
            lock (_lock)
            {
                _sounds[name] = sound;
            }
            // Bind runs after the sound is stored, so GetSound already finds it when
            // SoundInitialized is raised.
            sound.Bind(this);
        }

        public void RegisterSoundInDefaultGroup(string name, string resPath, SoundPlayerType playerType)
        {
            RegisterSound(name, DefaulSoundGroup, resPath, playerType);
        }

        public ISound GetSound(string name)
        {
            lock (_lock)
            {
                _sounds.TryGetValue(name, out var sound);
                return sound;
            }
        }

        public ISound GetSound(string name, string group)
        {
            var sound = GetSound(name);
            // A sound registered under another group counts as absent.
            return sound != null && sound.Group == group ? sound : null;
        }

        public void UnregisterSound(string name)
        {
            Sound sound;
            lock (_lock)
            {
                if (!_sounds.Remove(name, out sound))
                {
                    return;
                }
            }
            // Stop and Dispose run outside the lock, on a sound that can no longer be reached by
            // name.
            sound.Stop();
            sound.Dispose();
        }

        public void StopSound(string name)
        {
            GetSound(name)?.Stop();
        }

        public float GetGroupVolume(string group)
        {
            lock (_lock)
            {
                // A group never set has volume 1, so its sounds play at their own volume.
                return _groupVolumes.TryGetValue(group, out var volume) ? volume : 1.0f;
            }
        }

        public void SetGroupVolume(string group, float volume)
        {
            lock (_lock)
            {
                _groupVolumes[group] = volume;
            }
            // Example: group volume 0.5 and sound volume 0.8 give FinalVolume 1 × 0.5 × 0.8 = 0.4.
            foreach (var sound in Sounds().Where(s => s.Group == group))
            {
                sound.UpdateFinalVolume();
            }
        }

        private List<Sound> Sounds()
        {
            lock (_lock)
            {
                // Returns a copy, so callers can loop while UnregisterSound removes entries;
                // enumerating the dictionary itself during removal would throw.
                return _sounds.Values.ToList();
            }
        }

        public void Dispose()
        {
            DisposeInternal();
        }

        protected virtual void DisposeInternal()
        {
            foreach (var sound in Sounds())
            {
                UnregisterSound(sound.Name);
            }
        }
    }
}
