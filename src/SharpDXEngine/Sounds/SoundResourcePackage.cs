/*
 * Holds a loaded sound's raw stream along with the player-specific streams built from it. The
 * constructor can register a sound in the sound manager and copy the loading options onto it.
 * Initialize rewinds the raw stream and builds an in-memory random-access copy for MediaElement,
 * or a SoundStream and DataStream for XAudio2. Each of these is built only once, and Dispose
 * releases all of them.
 */
using System;
using System.IO;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Windows.Storage.Streams;
using Torrarex.GameEngine.Core;
using Torrarex.GameEngine.Rendering;
using Torrarex.GameEngine.Sounds;
using Torrarex.Win10.Core.Resources;
using Torrarex.Win10.Core.Storage.Obsolete;
using Torrarex.Win10.Core.Utils;
using SharpDX;
using SharpDX.Multimedia;
using SharpDX.XAudio2;

namespace Torrarex.SharpDXEngine.Sounds
{
    public class SoundResourcePackage : IDisposable
    {
        public SoundResourcePackage( Stream stream, SoundEffectLoadingOptions options, string resPath )
        {
            Stream = stream;
            Options = options;

            // With no Group, the sound goes to the default group. Looping is applied last, and on
            // a MediaElementSound setting it to true turns off the MultiInstancePlay value set
            // just before.
            if ( Options != null && Options.Register )
            {
                ISound createdSound = null;

                if ( Options.Group != null )
                {
                    EngineManagers.Sounds.RegisterSound( Options.Name, Options.Group, resPath, Options.PlayerType );
                    createdSound = EngineManagers.Sounds.GetSound( Options.Name, Options.Group );
                }
                else
                {
                    EngineManagers.Sounds.RegisterSoundInDefaultGroup( Options.Name, resPath, Options.PlayerType );
                    createdSound = EngineManagers.Sounds.GetSound( Options.Name );
                }

                createdSound.Volume = Options.Volume;
                createdSound.MultiInstancePlay = Options.MultiInstancePlay;
                createdSound.Pan = Options.Pan;
                createdSound.Looping = Options.Looping;
            }
        }

        public Stream Stream;

        public IRandomAccessStream MediaStream;

        public SoundStream SoundStream;

        public DataStream DataStream;

        public SoundEffectLoadingOptions Options;

        /// <summary>
        /// Initialize the correct resource streams depending on the engine used to play the sound
        /// </summary>
        /// <param name="playerType">Player type of the sound to create.</param>
        public async Task Initialize( SoundPlayerType playerType )
        {
            // Rewinding lets a package be initialized again, or for the other player type, and
            // still read from the start.
            Stream.Seek( 0, SeekOrigin.Begin );
            // The null check makes repeat calls reuse the existing copy, for example when several
            // sounds share one package.
            if ( playerType == SoundPlayerType.MediaElement && MediaStream == null )
            {
                MediaStream = new InMemoryRandomAccessStream();
                var data = new byte[ Stream.Length ];
                // The whole stream is buffered in memory, and the int cast requires its length to
                // fit in an int.
                await Stream.ReadExactlyAsync( data, 0, ( int )Stream.Length );
                await MediaStream.WriteAsync( data.AsBuffer() );
                // Rewinds the copy so that MediaElement starts reading at byte 0.
                MediaStream.Seek( 0 );
                data = null;
            }
            else if ( playerType == SoundPlayerType.XAudio2 && SoundStream == null )
            {
                SoundStream = new SoundStream( Stream );
                // DataStream is derived from SoundStream, which wraps the raw stream.
                DataStream = SoundStream.ToDataStream();
            }
        }

        public void Dispose()
        {
            // Releases the player streams and also the raw source stream, so the package cannot be
            // initialized again after this.
            MediaStream.SafeDispose();
            SoundStream.SafeDispose();
            DataStream.SafeDispose();
            Stream.SafeDispose();
        }
    }
}
