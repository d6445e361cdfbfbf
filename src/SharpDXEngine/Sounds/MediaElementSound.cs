/*
 * Plays a sound through XAML MediaElement controls that are placed in the manager's
 * SoundsContainer panel. Loading starts when the base class raises SoundInitialized.
 * ResourceComplete then stores the package's in-memory stream, sets Ready, and raises
 * SoundResourceReady so that Play calls made earlier can run. Each Play builds a new MediaElement
 * on the container's dispatcher and adds it to SoundsList. Stop, pause, volume and loop changes
 * walk that list, and OrganizeMultiInstancePlaying removes finished elements and stops the sound
 * in the manager once none are left. PrepareForReset must run before FinalizeReset, because the
 * second rebuilds elements from positions the first saved.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Storage.Streams;
using Windows.UI.Core;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Media;
using Torrarex.GameEngine.Core;
using Torrarex.GameEngine.Sounds;
using Torrarex.Win10.Core.Utils;

namespace Torrarex.SharpDXEngine.Sounds
{
    /// <summary>
    /// Implementation of sound for MEDIA_ELEMENT target
    /// </summary>
    public class MediaElementSound : Sound
    {
        /// <summary>
        /// Live MediaElements for this sound, one per playing instance, in creation order.
        /// </summary>
        private readonly List< MediaElement > SoundsList = new List< MediaElement >();

        /// <summary>
        /// Only ever incremented, so element names stay unique for the lifetime of this sound.
        /// </summary>
        private uint Count;

        /// <summary>
        /// Shared random-access stream copied from the resource package; every element is given
        /// this same stream as its source.
        /// </summary>
        private IRandomAccessStream Stream;

        private bool Ready;

        /// <summary>
        /// Playback positions saved by PrepareForReset, one per element, read back by
        /// FinalizeReset.
        /// </summary>
        private List< TimeSpan > PreviousPositions;

        // =============================================================================
        /// <summary>
        /// Constructor with default name and group. 
        /// </summary>
        /// <param name="name">Name for this sound.</param>
        /// <param name="sourceResPath">Path to the stream.</param>
        public MediaElementSound( string name, string sourceResPath ) : this( name, SoundManager.DefaulSoundGroup, sourceResPath ) { }

        // =============================================================================
        /// <summary>
        /// Primary constructor.
        /// </summary>
        /// <param name="group">Group for this sound.</param>
        /// <param name="name">Name for this sound.</param>
        /// <param name="sourceResPath">Path to the stream.</param>
        public MediaElementSound( string name, string group, string sourceResPath ) : base( name, group, sourceResPath )
        {
            // Loading waits until the base raises SoundInitialized; OrganizeSound then requests
            // the resource.
            SoundInitialized += OrganizeSound;
            PreviousPositions = new List< TimeSpan >();
        }

        /// <summary>
        /// Saves each element's position in list order and then tears every element down, so
        /// FinalizeReset can rebuild the same number of instances.
        /// </summary>
        public override void PrepareForReset()
        {
            PreviousPositions = new List< TimeSpan >();

            foreach ( var me in SoundsList )
            {
                PreviousPositions.Add( me.Position );
            }

            OrganizeStop();
        }

        /// <summary>
        /// Builds one element per saved position. For example, saved positions of 1.5 s and 3 s
        /// give two elements that resume at those points, and they autoplay only if State is still
        /// Playing.
        /// </summary>
        public override void FinalizeReset()
        {
            foreach ( var previousPosition in PreviousPositions )
            {
                var autoPlay = State == SoundState.Playing;
                CreateSoundInstance( autoPlay, previousPosition );
            }

            // Clearing the list stops a second FinalizeReset from creating duplicate elements.
            PreviousPositions.Clear();
        }

        /// <summary>
        /// Holds Play calls made before the stream was ready.
        /// </summary>
        private event EventHandler< EventArgs > SoundResourceReady;

        /// <summary>
        /// Lets the parameterless Play be attached as a SoundResourceReady handler.
        /// </summary>
        private void Play( object sender, EventArgs args )
        {
            Play();
        }

        // =============================================================================
        /// <summary>
        /// Plays a sound. In order to stop sound, call Stop().
        /// </summary>
        public sealed override void Play()
        {
            // Before loading finishes, each call adds one more handler. Three early Play calls
            // therefore give three instances once ready, and base.Play runs only when they do.
            if ( !Ready )
            {
                SoundResourceReady += Play;
                return;
            }

            // The element is created later on the dispatcher, so it may not exist yet when
            // base.Play runs.
            CreateSoundInstance( true, TimeSpan.Zero );

            base.Play();
        }

        /// <summary>
        /// A failed element is handled like one that ended: it is pruned from the list.
        /// </summary>
        private void MeOnMediaFailed( object sender, ExceptionRoutedEventArgs exceptionRoutedEventArgs )
        {
            OrganizeMultiInstancePlaying();
        }

        /// <summary>
        /// Manager must be an XAudio2SoundManager for this cast. If SoundsContainer is null,
        /// nothing is queued and no element is created.
        /// </summary>
        private void CreateSoundInstance( bool autoPlay, TimeSpan position )
        {
            ( ( XAudio2SoundManager )Manager ).SoundsContainer?.Dispatcher.RunAsync( CoreDispatcherPriority.Normal, () =>
            {
                var me = new MediaElement();

                // For example, the third instance of a sound named Shot becomes
                // "MediaElement_Shot_3".
                Count++;

                me.Name = "MediaElement_" + Name + "_" + Count;

                if ( (Manager as XAudio2SoundManager)?.SoundsContainer != null )
                {
                    try
                    {
                        (Manager as XAudio2SoundManager)?.SoundsContainer.Children.Add( me );
                    }
                    catch ( Exception )
                    {
                        //The element is already in the collection
                    }
                }

                // Every instance reads the same shared Stream, declared as audio/mpeg.
                me.SetSource( Stream, "audio/mpeg" );

                // When autoPlay is false, as in FinalizeReset while not Playing, the element stays
                // at its restored position until Resume calls Play on it.
                me.AutoPlay = autoPlay;
                me.IsLooping = Looping;
                me.Position = position;
                me.Volume = FinalVolume;
                SoundsList.Add( me );

                // A single looping instance gets no end handlers, so it stays in SoundsList until
                // Stop or a loop change removes it.
                if ( !Looping || MultiInstancePlay )
                {
                    me.CurrentStateChanged += VoiceEnd;
                    me.MediaEnded += ( sender, args ) => { OrganizeMultiInstancePlaying(); };
                }

                me.MediaFailed += MeOnMediaFailed;

                // Starts playback explicitly once the media opens, in addition to AutoPlay.
                me.MediaOpened += ( sender, args ) => { if ( autoPlay ) { me.Play(); } };
            } );
        }

        // =============================================================================
        /// <summary>
        /// Stops the sound. It's automatically called if looping is true and MultiInstancePlay is set to false.
        /// </summary>
        public sealed override void Stop()
        {
            // Before loading finishes this does nothing; Play calls already queued will still run
            // once the resource is ready.
            if ( !Ready )
            {
                return;
            }

            OrganizeStop();

            base.Stop();
        }

        // =============================================================================
        /// <summary>
        /// Pauses the sound.
        /// </summary>
        public sealed override void Pause()
        {
            if ( !Ready )
            {
                return;
            }

            // Pauses every element; Resume restarts all of them, including any created without
            // autoplay.
            OrganizePause( true );

            base.Pause();
        }

        // =============================================================================
        /// <summary>
        /// Resumes a paused sound.
        /// </summary>
        public sealed override void Resume()
        {
            if ( !Ready )
            {
                return;
            }

            OrganizePause( false );

            base.Resume();
        }

        // =============================================================================
        /// <summary>
        /// Sets the volume to a value from 0(mute) to 1(100%).
        /// </summary>
        protected sealed override void SetFinalVolume( float globalVolume, float groupVolume, float volume )
        {
            // The base call runs first so FinalVolume is current. Before Ready, only the stored
            // value changes, and each new element reads it when it is created.
            base.SetFinalVolume( globalVolume, groupVolume, volume );

            if ( !Ready )
            {
                return;
            }

            OrganizeSetVolume( FinalVolume );
        }

        public override bool Looping
        {
            set
            {
                base.Looping = value;
                // Turning looping on forces MultiInstancePlay off, so only one looping instance
                // plays at a time.
                if ( Looping )
                {
                    MultiInstancePlay = false;
                }

                if ( !Ready )
                {
                    return;
                }

                // Applies the change by restarting playback through OrganizeSetLoop.
                OrganizeSetLoop();
            }
        }

        protected override void DisposeManagedResources()
        {
            // Detaches both handlers and releases the shared stream; elements already in
            // SoundsList are left as they are.
            SoundResourceReady -= Play;
            SoundInitialized -= OrganizeSound;

            Stream?.Dispose();
            Stream = null;

            base.DisposeManagedResources();
        }

        protected float ValidateVolume( float volume )
        {
            // Clamps to 0..1: 1.4 becomes 1, -0.2 becomes 0, and 0.5 is unchanged.
            return volume > 1 ? 1 : volume < 0 ? 0 : volume;
        }

        // =============================================================================
        /// <summary>
        /// Organizes the build of the sound
        /// </summary>
        private void OrganizeSound( object sender, EventArgs args )
        {
            // Asks the resource manager to load ResourcePath from any file source, with
            // ResourceComplete as the callback.
            EngineManagers.Resources.CreateResource( ResourcePath, Win10.Core.Storage.Obsolete.FileSource.Any, ResourceComplete );

            // Unsubscribes so a later SoundInitialized does not request the resource again.
            SoundInitialized -= OrganizeSound;
        }

        /// <summary>
        /// Runs as async void: prepares the package for MediaElement playback and keeps its
        /// MediaStream.
        /// </summary>
        private async void ResourceComplete( string resourceFile, Win10.Core.Resources.ResourceHandle resourceHandler )
        {
            var mediaPackage = resourceHandler.Read< SoundResourcePackage >();

            await mediaPackage.Initialize( SoundPlayerType.MediaElement );
            Stream = mediaPackage.MediaStream;

            // Ready is set before the event is raised so that deferred Play calls pass the Ready
            // check instead of queuing themselves again.
            Ready = true;

            SoundResourceReady.SafeInvoke( this );

            //Remove handler to avoid memory leaks, because this sound may never be played instead of beside this resource may
            //remain no referenced after this
            SoundResourceReady -= Play;
        }

        /// <summary>
        /// A Closed or Stopped element triggers pruning unless the whole sound is Paused. A sender
        /// that is not a MediaElement gives a null state and is ignored.
        /// </summary>
        private void VoiceEnd( object sender, RoutedEventArgs e )
        {
            var state = ( sender as MediaElement )?.CurrentState;
            if ( State != SoundState.Paused && ( state == MediaElementState.Closed || state == MediaElementState.Stopped ) )
            {
                OrganizeMultiInstancePlaying();
            }
        }

        /// <summary>
        /// Stops each element, removes it from the container and then empties the list.
        /// </summary>
        private void OrganizeStop()
        {
            var count = SoundsList.Count;
            var manager = ( XAudio2SoundManager )Manager;

            for ( var i = 0; i < count; i++ )
            {
                SoundsList[ i ].Stop();
                manager.SoundsContainer?.Children.Remove( SoundsList[ i ] );
            }

            SoundsList.Clear();
        }

        /// <summary>
        /// true pauses every element; false resumes every element by calling Play.
        /// </summary>
        private void OrganizePause( bool pause )
        {
            var count = SoundsList.Count;

            for ( var i = 0; i < count; i++ )
            {
                if ( pause )
                {
                    SoundsList[ i ].Pause();
                }
                else
                {
                    SoundsList[ i ].Play();
                }
            }
        }

        private void OrganizeSetVolume( float volume )
        {
            var count = SoundsList.Count;

            for ( var i = 0; i < count; i++ )
            {
                SoundsList[ i ].Volume = volume;
            }
        }

        /// <summary>
        /// With at least one element, stops them all and starts one fresh instance from the
        /// beginning, so several voices collapse into one and positions are lost.
        /// </summary>
        private void OrganizeSetLoop()
        {
            if ( SoundsList == null )
            {
                return;
            }

            if ( SoundsList.Count <= 0 )
            {
                return;
            }

            OrganizeStop();
            Play();
        }

        /// <summary>
        /// First gathers every element that is Closed, Stopped or Paused, so the list is not
        /// changed while it is being scanned. Each gathered element is then stopped, removed and
        /// counted once through MultiInstanceStop.
        /// </summary>
        private void OrganizeMultiInstancePlaying()
        {
            var temporaryList = new List< MediaElement >();
            var count = SoundsList.Count;

            for ( var i = 0; i < count; i++ )
            {
                if ( SoundsList[ i ].CurrentState == MediaElementState.Closed
                    || SoundsList[ i ].CurrentState == MediaElementState.Stopped
                    || SoundsList[ i ].CurrentState == MediaElementState.Paused )
                {
                    temporaryList.Add( SoundsList[ i ] );
                }
            }

            count = temporaryList.Count;
            var manager = ( XAudio2SoundManager )Manager;

            for ( var i = 0; i < count; i++ )
            {
                temporaryList[ i ].Stop();
                if ( Manager != null )
                {
                    manager.SoundsContainer?.Children.Remove( temporaryList[ i ] );
                }

                SoundsList.Remove( temporaryList[ i ] );
                MultiInstanceStop();
            }

            // When no element is left, the manager is told to stop this sound by name.
            if ( SoundsList.Count <= 0 )
            {
                Manager?.StopSound( Name );
            }
        }
    }
}
