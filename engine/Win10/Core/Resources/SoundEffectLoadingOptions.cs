using Torrarex.GameEngine.Sounds;

namespace Torrarex.Win10.Core.Resources
{
    // Options for a sound resource: with Register, loading it registers a sound under Name in Group (null = default group).
    public class SoundEffectLoadingOptions
    {
        public bool Register { get; set; } = true;
        public string Name { get; set; }
        public string Group { get; set; }
        public SoundPlayerType PlayerType { get; set; } = SoundPlayerType.XAudio2;
        public float Volume { get; set; } = 1.0f;
        public float Pan { get; set; }
        public bool Looping { get; set; }
        public bool MultiInstancePlay { get; set; }
    }
}
