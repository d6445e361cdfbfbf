/*
 * Checks the resource manager's caching and its errors. Two CreateResource calls for one file,
 * differing only in letter case, must share one handle. Release must drop it, so that a later load
 * yields a new package. Unknown extensions and non-loader types must throw NotSupportedException
 * without registering anything.
 */
using System;
using System.Threading;
using Torrarex.GameEngine.Core;
using Torrarex.SharpDXEngine.Rendering.Models;
using Torrarex.Win10.Core.Resources;
using Torrarex.Win10.Core.Storage.Obsolete;
using Xunit;

namespace Torrarex.SharpDXEngine.Tests
{
    public class ResourceTests
    {
        /// <summary>
        /// One face over three vertices, which the OBJ loader must turn into 3 indices.
        /// </summary>
        private const string Triangle = "v 0 0 0\nv 1 0 0\nv 0 1 0\nf 1 2 3\n";

        [Fact]
        public void ResourceLoadsOnceForBothCallersAndReleaseUnloadsIt()
        {
            TestHost.Start();
            var path = TestHost.Write("ResourceTests/Tri.OBJ", System.Text.Encoding.ASCII.GetBytes(Triangle));
            ResourceHandle first = null, second = null;
            // The callbacks may run on other threads, so the test blocks on a countdown of two,
            // for up to five seconds.
            var both = new CountdownEvent(2);
            EngineManagers.Resources.CreateResource(path, FileSource.Assets, (id, handle) => { first = handle; both.Signal(); });
            // The lower-cased path must reach the same handle, so ids ignore case.
            EngineManagers.Resources.CreateResource(path.ToLowerInvariant(), FileSource.Assets, (id, handle) => { second = handle; both.Signal(); });

            Assert.True(both.Wait(5000));
            Assert.Same(first, second);
            var package = first.Read<ModelResourcePackage>();
            Assert.Equal(3, package.Model.Indices.Length);
            Assert.Same(first, EngineManagers.Resources.GetResource(first.Id));

            EngineManagers.Resources.ReleaseResource(path);
            Assert.False(EngineManagers.Resources.ResourceExists(path));
            // After release, loading again must produce a new package, not the one still held
            // here.
            Assert.NotSame(package, TestHost.Load(path).Read<ModelResourcePackage>());
        }

        [Fact]
        public void UnknownExtensionOrLoaderIsAnError()
        {
            TestHost.Start();
            var error = Assert.Throws<NotSupportedException>(() => EngineManagers.Resources.CreateResource("ResourceTests/a.xyz", FileSource.Assets, null));
            Assert.Contains(".xyz", error.Message);
            // Passing a type that is not a resource loader is refused too.
            Assert.Throws<NotSupportedException>(() => EngineManagers.Resources.CreateResource("ResourceTests/a.obj", typeof(ResourceTests), FileSource.Assets));
            Assert.False(EngineManagers.Resources.ResourceExists("ResourceTests/a.xyz"));
        }
    }
}
