/*
 * Declares the states and player kinds of sounds and the contracts for a sound and its manager;
 * Sound implements ISound, and its Pause only moves Playing to Paused while Resume only moves
 * Paused back.
 */
using System;

namespace Torrarex.GameEngine.Sounds
{
    public enum SoundState
    {
        /// <summary>
        /// As the first member this is the enum's default value, so a new Sound reports Stopped
        /// until Play is called.
        /// </summary>
        Stopped,
        Playing,
        Paused
    }

    public enum SoundPlayerType
    {
        XAudio2,
        MediaElement
    }

    public interface ISound : IDisposable
    {
        string Group { get; }
        SoundState State { get; }
        float Volume { get; set; }
        float Pan { get; set; }
        bool Looping { get; set; }
        bool MultiInstancePlay { get; set; }
        int MultiInstancePlayLimit { get; set; }
        void Play();
        void Stop();
        void Pause();
        void Resume();
    }

    public interface ISoundManager : IDisposable
    {
        void RegisterSound(string name, string group, string resPath, SoundPlayerType playerType);
        void RegisterSoundInDefaultGroup(string name, string resPath, SoundPlayerType playerType);
        ISound GetSound(string name);
        ISound GetSound(string name, string group);
        void UnregisterSound(string name);
        void SetGroupVolume(string group, float volume);
    }
}
