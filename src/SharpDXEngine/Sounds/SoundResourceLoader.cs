/*
 * Loads sound files as SoundResourcePackage objects for the resource manager. The path overload
 * lowercases the extension and, for non-MIDI files while the static flag is unset, looks for an
 * in-memory data buffer. If the buffer is present, it is loaded as WAV; if not, a non-WAV file is
 * reported as a null resource. Other cases open the file and pass the stream to the stream
 * overload, which builds the package and reports it. Unloading unregisters any sound the package
 * registered and disposes the package.
 */
using System;
using System.IO;
using Torrarex.GameEngine.Rendering;
using Torrarex.GameEngine.Core;
using Torrarex.Win10.Core.Resources;
using Torrarex.Win10.Core.Storage.Obsolete;

namespace Torrarex.SharpDXEngine.Sounds
{
    /// <summary>
    /// Loads resources for sounds
    /// </summary>
    public class SoundResourceLoader : ResourceLoader< SoundResourcePackage >
    {
        /// <summary>
        /// Static, so it is shared by every loader. Once set it stays set, and later non-MIDI
        /// requests go straight to opening the file.
        /// </summary>
        private static bool _noMediaFoundation;

        /// <summary>
        /// Overrides the type name, the more frendly name to report errors
        /// </summary>
        public override string TypeName => "Sound";

        // =============================================================================
        /// <summary>
        /// Constructor
        /// </summary>
        public SoundResourceLoader() : base( FileManager.Current, EngineManagers.Resources ) { }

        // =============================================================================
        /// <summary>
        /// Loads a resource using a file stream.
        /// </summary>
        protected override void LoadResource( string resourceFile, string id, string extension, object options, FileSource fileSource,
            Action< string, object > callback )
        {
            var resourceExtension = extension.ToLowerInvariant();
            // For example, "Boom.WAV" gives ".wav" and enters this block, while ".midi" skips it.
            if ( resourceExtension != ".midi" && !_noMediaFoundation )
            {
                byte[] data = null;
                try
                {
                }
                catch ( FileNotFoundException x )
                {
                    // Only this specific HResult sets the flag; any other FileNotFoundException is
                    // rethrown.
                    if ( x.HResult == -2147024770 )
                    {
                        _noMediaFoundation = true;
                    }
                    else
                    {
                        throw;
                    }
                }

                if ( data != null )
                {
                    // The buffer is wrapped in a memory stream and treated as WAV, so the file
                    // itself is not opened.
                    LoadResource( new MemoryStream( data ), id, ".wav", options, callback );

                    return;
                }

                // With the flag unset and no buffer, an ".mp3" request reports a null resource.
                // With the flag set, the same request skips this block and opens the file.
                if ( resourceExtension != ".wav" )
                {
                    callback( id, null );

                    return;
                }
            }

            // The callback receives the opened stream, and the stream overload then builds the
            // package.
            FileManager.OpenStream( resourceFile, FileSource.Any, OpenMode.Read, ( fn, stream ) => { LoadResource( stream, id, extension, options, callback ); } );
        }

        // =============================================================================
        /// <summary>
        /// Loads a resource using a memory stream.
        /// </summary>
        protected override void LoadResource( Stream stream, string id, string extension, object options, Action< string, object > callback )
        {
            // If options is not a SoundEffectLoadingOptions, the package gets null options and
            // registers nothing.
            var soundRes = new SoundResourcePackage( stream, options as SoundEffectLoadingOptions, id );

            callback?.Invoke( id, soundRes );

        }

        // =============================================================================
        /// <summary>
        /// Unloads a resource.
        /// </summary>
        protected override void UnloadResource( SoundResourcePackage resource )
        {

            // Unregisters only when the options asked for registration at load time, which mirrors
            // the package constructor.
            if ( resource.Options != null && resource.Options.Register )
            {
                EngineManagers.Sounds.UnregisterSound( resource.Options.Name );
            }

            resource.Dispose();

        }
    }
}
