using System.Linq;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using Torrarex.GameEngine.Rendering;
using Torrarex.GameEngine.Scenes.Nodes;
using Torrarex.SharpDXEngine.Rendering.Shaders;
using Torrarex.SharpDXEngine.Rendering.Textures;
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
            TestHost.FramesUntil(() => sprite.IsLoaded);
            return sprite;
        }

        [Fact]
        public void PresentOnAHungDeviceMakesNewDeviceAndDrawingGoesOn()
        {
            StartWithSprite();
            var devices = TestHost.RenderManager.Devices;
            var oldDevice = devices.Device3D;
            var shader = EngineManagers().GetResource(TexturedVs).Read<ShaderResourcePackage>();
            var oldShader = shader.VertexShader;
            var texture = EngineManagers().GetResource("DeviceLossTests/white.png").Read<Texture2DResourcePackage>();
            var oldTexture = texture.Texture;
            var array = new Texture2DResourcePackage(devices);
            array.UpdateTexture(new Texture2D(oldDevice, new Texture2DDescription { Width = 2, Height = 2, MipLevels = 1, ArraySize = 2, Format = Format.R8G8B8A8_UNorm, SampleDescription = new SampleDescription(1, 0), BindFlags = BindFlags.ShaderResource }), null, false);
            var slices = Enumerable.Range(1, 32).Select(i => (byte)i).ToArray();
            slices.CopyTo(array.Texture.Data, 0);
            var restored = 0;
            devices.DeviceRestored += (s, e) => restored++;

            oldDevice.MarkRemoved(ResultCode.DeviceHung); // Present reports DeviceRemoved whatever the cause
            TestHost.Frames(1);

            Assert.NotSame(oldDevice, devices.Device3D);
            Assert.Equal(1, restored);
            Assert.False(devices.IsRestoreDeviceNeeded);
            Assert.NotSame(oldShader, shader.VertexShader);
            Assert.Equal(oldShader.Bytecode, shader.VertexShader.Bytecode);
            Assert.NotSame(oldTexture, texture.Texture);
            Assert.Equal(oldTexture.Data, texture.Texture.Data);
            Assert.Equal(slices, array.Texture.Data);
            var swapChain = ComObject.As<ISwapChainPanelNative>(TestHost.Page.Panel).SwapChain;
            var presents = swapChain.PresentCount;
            Assert.NotEmpty(TestHost.DrawOneFrame());
            Assert.Equal(presents + 1, swapChain.PresentCount);
        }

        [Fact]
        public void LostGatesDrawingUntilRestoredAndResetRestoresTheDevice()
        {
            StartWithSprite();
            var devices = TestHost.RenderManager.Devices;
            var events = new System.Collections.Generic.List<string>();
            devices.DeviceLost += (s, e) => events.Add("lost " + e.Status);
            devices.DeviceRestored += (s, e) => events.Add("restored");

            devices.DeviceStatusInvalid(Direct3DDeviceStatus.DEVICE_REMOVED);
            Assert.Empty(TestHost.DrawOneFrame());
            devices.DeviceStatusRestored();
            Assert.NotEmpty(TestHost.DrawOneFrame());
            Assert.Equal(new[] { "lost DEVICE_REMOVED", "restored" }, events.ToArray());

            var oldDevice = devices.Device3D;
            devices.DeviceStatusInvalid(Direct3DDeviceStatus.DEVICE_RESET);
            Assert.NotSame(oldDevice, devices.Device3D);
            Assert.False(devices.IsRestoreDeviceNeeded);
            Assert.NotEmpty(TestHost.DrawOneFrame());
        }

        private static Win10.Core.Resources.ResourceRegistry EngineManagers() => GameEngine.Core.EngineManagers.Resources;
    }
}
