using System;
using Torrarex.GameEngine.Maths;

namespace Torrarex.GameEngine.Rendering.RenderTargets
{
    public enum RenderTargetTypes
    {
        SwapChainPanelBackBuffer = 0,
        BackBuffer = SwapChainPanelBackBuffer,
        Texture2D = 1
    }

    public interface IRenderTarget
    {
        event EventHandler<EventArgs> SizeChanged;

        int Width { get; }
        int Height { get; }
        Color4 ClearColor { get; set; }
        bool Enabled { get; set; }
        bool Dirty { get; set; }
        string ResourcePath { get; }
        uint RenderPriority { get; set; }

        void Reset(IRenderDeviceManager devices);
    }

    public interface IBackBufferRenderTarget : IRenderTarget
    {
        event EventHandler<EventArgs> DpiChanged;

        float Dpi { get; }
        DisplayViewState ViewState { get; }
    }
}
