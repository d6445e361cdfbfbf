using System.Linq;
using SharpDX;
using SharpDX.DXGI;
using Torrarex.GameEngine.Rendering;
using Torrarex.GameEngine.Scenes.Nodes;
using Torrarex.SharpDXEngine.Rendering.Shaders;
using Xunit;

namespace Torrarex.SharpDXEngine.Tests
{
    public class DeviceLossTests
    {
        private const string TexturedVs = "SharpDXEngine\\Rendering\\Shaders\\Builtin\\Bin\\Textured_VS.fxo";

        private static SpriteNode StartWithSprite()
        {
            TestHost.Start();
            var sprite = new SpriteNode(TestHost.Write("DeviceLossTests/white.png", TestData.Png(2, 2, (x, y) => 0xFFFFFFFF)));
            TestHost.Scene.AddNode(sprite);
            TestHost.FramesUntil(() => TestHost.DrawOneFrame().Length > 0);
            return sprite;
        }

        [Fact]
        public void PresentOnRemovedDeviceMakesNewDeviceAndDrawingGoesOn()
        {
            StartWithSprite();
            var devices = TestHost.RenderManager.Devices;
            var oldDevice = devices.Device3D;
            var shader = EngineManagers().GetResource(TexturedVs).Read<ShaderResourcePackage>();
            var oldShader = shader.VertexShader;
            var restored = 0;
            devices.DeviceRestored += (s, e) => restored++;

            oldDevice.MarkRemoved(ResultCode.DeviceRemoved);
            TestHost.Frames(1);

            Assert.NotSame(oldDevice, devices.Device3D);
            Assert.Equal(1, restored);
            Assert.False(devices.IsRestoreDeviceNeeded);
            Assert.NotSame(oldShader, shader.VertexShader);
            Assert.Equal(oldShader.Bytecode, shader.VertexShader.Bytecode);
            var swapChain = ComObject.As<ISwapChainPanelNative>(TestHost.Page.Panel).SwapChain;
            var presents = swapChain.PresentCount;
            Assert.NotEmpty(TestHost.DrawOneFrame());
            Assert.Equal(presents + 1, swapChain.PresentCount);
        }

        [Fact]
        public void StatusInvalidGatesDrawingUntilRestoredAndDeepRaisesItsEvent()
        {
            StartWithSprite();
            var devices = TestHost.RenderManager.Devices;
            var events = new System.Collections.Generic.List<string>();
            devices.DeviceLost += (s, e) => events.Add("lost " + e.Status);
            devices.DeviceReset += (s, e) => events.Add("reset " + e.Status);
            devices.DeviceRestored += (s, e) => events.Add("restored");

            devices.DeviceStatusInvalid(Direct3DDeviceStatus.DEVICE_RESET, false);
            Assert.Empty(TestHost.DrawOneFrame());
            devices.DeviceStatusRestored();
            Assert.NotEmpty(TestHost.DrawOneFrame());

            var oldDevice = devices.Device3D;
            devices.DeviceStatusInvalid(Direct3DDeviceStatus.DEVICE_HUNG);
            Assert.NotSame(oldDevice, devices.Device3D);
            Assert.NotEmpty(TestHost.DrawOneFrame());
            Assert.Contains("lost DEVICE_HUNG", events);
            Assert.Equal(2, events.Count(e => e == "restored"));
            Assert.DoesNotContain(events, e => e.StartsWith("reset"));
        }

        private static Win10.Core.Resources.ResourceRegistry EngineManagers() => GameEngine.Core.EngineManagers.Resources;
    }
}
