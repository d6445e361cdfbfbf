/*
 * Exercises engine sounds against a freshly started test host. Each test registers a generated WAV
 * under a name, plays it, and checks its state through the public ISound members. For XAudio2
 * sounds it also reads the source voices by reflection from the private _voiceList. Those voice
 * checks cover the instance limit, group and sound volume, looping, pan and pausing. Other tests
 * send a failing load to a custom synchronization context and drive MediaElement playback in a
 * XAML panel, including across a device reset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using SharpDX.XAudio2;
using Torrarex.GameEngine.Core;
using Torrarex.GameEngine.Sounds;
using Torrarex.SharpDXEngine.Sounds;
using Torrarex.Win10.Core.Resources;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Media;
using Xunit;

namespace Torrarex.SharpDXEngine.Tests
{
    public class SoundTests
    {
        // 22050 Hz 16-bit mono: 0.1 s is 4410 bytes at 44100 bytes per second.
        private static ISound Register(string name, SoundEffectLoadingOptions options, byte[] wav = null)
        {
            // The name is set here, so callers pass options without one, and the same name is the
            // key for GetSound below.
            options.Name = name;
            // Writes the file under SoundTests/ and loads it with the options. This blocks until
            // the load callback has fired, or fails after 5 s, before the sound is looked up.
            TestHost.Load(TestHost.Write("SoundTests/" + name + ".wav", wav ?? TestData.Wav(22050, 0.1)), options);
            return EngineManagers.Sounds.GetSound(name);
        }

        /// <summary>
        /// The list object itself is returned, so a later Stop shows up in it. Callers call ToArray
        /// to keep hold of voices after they are removed.
        /// </summary>
        private static List<SourceVoice> Voices(ISound sound) =>
            (List<SourceVoice>)typeof(XAudio2Sound).GetField("_voiceList", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(sound);

        [Fact]
        public void XAudio2SoundPlaysPausesResumesAndStopsThroughSourceVoicesUpToItsInstanceLimit()
        {
            TestHost.Start();
            EngineManagers.Sounds.SetGroupVolume("fx", 0.5f);
            // The voice volume expected below is group volume times sound volume: 0.5 × 0.8 = 0.4.
            // After the group is changed it becomes 0.25 × 0.8 = 0.2.
            var sound = Register("shot", new SoundEffectLoadingOptions { Group = "fx", Volume = 0.8f, MultiInstancePlay = true });
            // Looking the sound up by name together with its group must return the same instance.
            Assert.Same(sound, EngineManagers.Sounds.GetSound("shot", "fx"));
            sound.MultiInstancePlayLimit = 2;

            // With the limit at 2, the third Play must not add a third voice.
            sound.Play();
            sound.Play();
            sound.Play();

            // Copied so the voices can still be checked after Stop empties the list.
            var voices = Voices(sound).ToArray();
            Assert.Equal(2, voices.Length);
            Assert.All(voices, v => Assert.True(v.IsRunning));
            // Each voice queues the whole 0.1 s clip as one buffer.
            Assert.All(voices, v => Assert.Equal(4410, v.QueuedBuffers.Single().AudioBytes));
            Assert.All(voices, v => Assert.Equal(0.4f, v.Volume, 5));
            Assert.Equal(SoundState.Playing, sound.State);

            sound.Pause();
            Assert.Equal(SoundState.Paused, sound.State);
            Assert.All(voices, v => Assert.False(v.IsRunning));
            sound.Resume();
            Assert.Equal(SoundState.Playing, sound.State);
            Assert.All(voices, v => Assert.True(v.IsRunning));

            // Changing the group volume must reach voices that are already playing.
            EngineManagers.Sounds.SetGroupVolume("fx", 0.25f);
            Assert.All(voices, v => Assert.Equal(0.2f, v.Volume, 5));

            sound.Stop();
            Assert.Equal(SoundState.Stopped, sound.State);
            // Stop both empties the voice list and flushes each voice's queued buffer.
            Assert.Empty(Voices(sound));
            Assert.All(voices, v => Assert.Empty(v.QueuedBuffers));
        }

        [Fact]
        public void NonLoopingSoundStopsAfterItsDurationLoopingKeepsPlaying()
        {
            TestHost.Start();
            // Only this sound names the XAudio2 player type. The looping one uses the default, and
            // Voices still reads it as an XAudio2Sound below.
            var once = Register("once", new SoundEffectLoadingOptions { PlayerType = SoundPlayerType.XAudio2 });
            var loop = Register("loop", new SoundEffectLoadingOptions { Looping = true });

            var clock = System.Diagnostics.Stopwatch.StartNew();
            once.Play();
            loop.Play();
            Assert.Equal(SoundState.Playing, once.State);
            // Frames are raised until the 0.1 s sound reports Stopped on its own.
            TestHost.FramesUntil(() => once.State == SoundState.Stopped);

            // At least the clip length of 100 ms must pass, and the upper bound leaves room for
            // frame pacing.
            Assert.InRange(clock.ElapsedMilliseconds, 100, 1000);
            Assert.Empty(Voices(once));
            Assert.Equal(SoundState.Playing, loop.State);
            // The looping voice keeps its buffer queued with an infinite loop count.
            Assert.Equal(AudioBuffer.LoopInfinite, Voices(loop).Single().QueuedBuffers.Single().LoopCount);
        }

        [Fact]
        public void PanSetsTheStereoOutputMatrixOfStereoSourcesOnly()
        {
            TestHost.Start();
            // 0.2 s of mono data at 22050 Hz is 4410 samples, or 8820 bytes.
            var stereo = TestData.Wav(22050, 0.2);
            // Patches the WAV header into stereo. The channel count at byte 22 becomes 2, the byte
            // rate at 28 becomes 22050 × 4, and the block align at 32 becomes 4. The data is
            // unchanged, so it now plays as 0.1 s of stereo.
            stereo[22] = 2;
            BitConverter.GetBytes(22050 * 4).CopyTo(stereo, 28);
            stereo[32] = 4;
            var wide = Register("wide", new SoundEffectLoadingOptions { Pan = 0.5f, Looping = true }, stereo);
            var mono = Register("mono", new SoundEffectLoadingOptions { Looping = true });

            wide.Play();
            mono.Play();
            // Pan 0.5 gives 0.25 and 0.75, which fits (1 − pan)/2 and (1 + pan)/2. Pan −1 below
            // gives 1 and 0.
            Assert.Equal(new[] { 0.25f, 0, 0, 0.75f }, Voices(wide).Single().OutputMatrix);

            wide.Pan = -1f;
            mono.Pan = 1f;
            Assert.Equal(new[] { 1f, 0, 0, 0 }, Voices(wide).Single().OutputMatrix);
            // A mono source gets no output matrix, even after its pan is set.
            Assert.Null(Voices(mono).Single().OutputMatrix);
        }

        [Fact]
        public void BadWaveFailsOnTheHostContextAndPlaysNothing()
        {
            TestHost.Start();
            var host = new HostContext();
            var previous = SynchronizationContext.Current;
            // The load runs while the host context is current, so the failure it posts lands in
            // host.Error.
            SynchronizationContext.SetSynchronizationContext(host);
            var bad = Register("bad", new SoundEffectLoadingOptions(), System.Text.Encoding.ASCII.GetBytes("not a wave file at all"));
            // Restored so the test's context does not stay on this thread.
            SynchronizationContext.SetSynchronizationContext(previous);

            Assert.NotNull(host.Error);
            // Playing a sound whose load failed leaves it Stopped.
            bad.Play();
            Assert.Equal(SoundState.Stopped, bad.State);
        }

        // The UI thread's context: an async void handler's exception reaches it (Application.UnhandledException in UWP).
        internal class HostContext : SynchronizationContext
        {
            /// <summary>
            /// Null until a posted callback throws; a later failure overwrites an earlier one.
            /// </summary>
            public Exception Error;

            /// <summary>
            /// Runs the callback inline on the posting thread instead of queueing it, so the
            /// exception is caught here and kept for the test to check.
            /// </summary>
            public override void Post(SendOrPostCallback d, object state)
            {
                try { d(state); } catch (Exception e) { Error = e; }
            }
        }

        [Fact]
        public void MediaElementSoundPlaysInTheAttachedContainerAndNothingWithout()
        {
            TestHost.Start();
            // The cast reaches AttachSoundsContainer on the concrete manager.
            var manager = (XAudio2SoundManager)EngineManagers.Sounds;
            var panel = TestHost.Page.Panel;
            var sound = Register("me", new SoundEffectLoadingOptions { PlayerType = SoundPlayerType.MediaElement, Volume = 0.5f });
            // Ready is private, so it is polled by reflection until the media has loaded; only
            // then does the test play.
            var ready = typeof(MediaElementSound).GetField("Ready", BindingFlags.NonPublic | BindingFlags.Instance);
            TestHost.FramesUntil(() => (bool)ready.GetValue(sound));
            // With no container attached, Play adds no element to the panel.
            sound.Play();
            TestHost.Frames(3);
            Assert.Empty(panel.Children);

            manager.AttachSoundsContainer(panel);
            sound.Play();
            // Once a container is attached, Play adds a MediaElement, and frames run until it
            // reports Playing.
            TestHost.FramesUntil(() => panel.Children.OfType<MediaElement>().Any(m => m.CurrentState == MediaElementState.Playing));
            var element = panel.Children.OfType<MediaElement>().Single();
            Assert.Equal(0.5, element.Volume, 5);
            sound.Pause();
            Assert.Equal(MediaElementState.Paused, element.CurrentState);
            sound.Resume();
            Assert.Equal(MediaElementState.Playing, element.CurrentState);
            sound.Volume = 0.2f;
            Assert.Equal(0.2, element.Volume, 5);
            // Stop removes the element from the panel and leaves it Stopped.
            sound.Stop();
            Assert.Empty(panel.Children);
            Assert.Equal(MediaElementState.Stopped, element.CurrentState);

            // Played to its end, the element is added and then removed without further calls, and
            // the sound reports Stopped.
            sound.Play();
            TestHost.FramesUntil(() => panel.Children.Count == 1);
            TestHost.FramesUntil(() => panel.Children.Count == 0);
            Assert.Equal(SoundState.Stopped, sound.State);

            // Unregistering while playing is followed only by frames, so the test just requires
            // that nothing throws.
            sound.Play();
            EngineManagers.Sounds.UnregisterSound("me");
            TestHost.Frames(3);
        }

        [Fact]
        public void MediaElementSoundStaysPausedAtItsPositionThroughADeviceReset()
        {
            TestHost.Start();
            var panel = TestHost.Page.Panel;
            ((XAudio2SoundManager)EngineManagers.Sounds).AttachSoundsContainer(panel);
            // One second long, so the position taken after 100 ms falls inside the clip. The cast
            // to Sound reaches PrepareForReset and FinalizeReset.
            var sound = (Sound)Register("music", new SoundEffectLoadingOptions { PlayerType = SoundPlayerType.MediaElement }, TestData.Wav(22050, 1));
            TestHost.FramesUntil(() => (bool)typeof(MediaElementSound).GetField("Ready", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(sound));
            sound.Play();
            TestHost.FramesUntil(() => panel.Children.OfType<MediaElement>().Any(m => m.CurrentState == MediaElementState.Playing));
            // Lets playback advance so the saved position is mid-clip.
            Thread.Sleep(100);
            sound.Pause();
            var position = panel.Children.OfType<MediaElement>().Single().Position;

            sound.PrepareForReset();
            sound.FinalizeReset();
            TestHost.Frames(3);
            // The element is read from the panel again after the reset. It must keep the saved
            // position and must not have resumed.
            var element = panel.Children.OfType<MediaElement>().Single();
            Assert.Equal(position, element.Position);
            Assert.NotEqual(MediaElementState.Playing, element.CurrentState);
            sound.Resume();
            Assert.Equal(MediaElementState.Playing, element.CurrentState);
        }
    }
}
