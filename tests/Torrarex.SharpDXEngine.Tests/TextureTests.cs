using System;
using Xunit;

namespace Torrarex.SharpDXEngine.Tests
{
    public class TextureTests
    {
        [Fact]
        public void Probe()
        {
            TestHost.Start();
            TestHost.Write("TextureTests/x.jxr", new byte[] { 0x49, 0x49, 0xBC, 1, 0, 0, 0, 0 });
            var e = Record.Exception(() => TestHost.Load("TextureTests/x.jxr"));
            Console.WriteLine("EXC " + e);
        }
    }
}
