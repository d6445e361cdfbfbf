using System.Threading.Tasks;
using Torrarex.GameEngine.Core;
using Torrarex.SharpDXEngine.Rendering.RenderTargets;
using Windows.UI.Xaml;
using Xunit;

namespace Torrarex.SharpDXEngine.Tests
{
    public class LifecycleTests
    {
        [Fact]
        public void SuspendPausesAfterTheGameListenersFinishAndResumeRestartsFrames()
        {
            var game = TestHost.Start();
            var pausedInListener = true;
            var resumed = false;
            game.Suspending += async () =>
            {
                await Task.Delay(50);
                pausedInListener = game.IsPaused;
            };
            game.Resuming += () => resumed = true;
            var swapChain = ((SwapChainBackBufferTarget)TestHost.RenderManager.Target).GetSwapChain();

            Assert.True(Application.Current.Suspend());
            Assert.False(pausedInListener);
            Assert.True(game.IsPaused && Lifecycle.IsSuspended);
            var presents = swapChain.PresentCount;
            TestHost.Frames(2);
            Assert.Equal(presents, swapChain.PresentCount);

            Application.Current.Resume();
            Assert.True(resumed);
            Assert.False(game.IsPaused || Lifecycle.IsSuspended);
            TestHost.Frames(2);
            Assert.True(swapChain.PresentCount > presents);
        }

        [Fact]
        public void WithoutListenersSuspendPausesAtOnceAndADisposedGameNoLongerListens()
        {
            var disposed = TestHost.Start();
            var game = TestHost.Start();

            Assert.True(Application.Current.Suspend());
            Assert.True(game.IsPaused);
            Assert.False(disposed.IsPaused);
            Application.Current.Resume();
            Assert.False(game.IsPaused);
        }
    }
}
