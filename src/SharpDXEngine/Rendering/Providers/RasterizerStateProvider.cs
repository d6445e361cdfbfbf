/*
 * Creates three rasterizer states that differ only in cull mode, all with solid fill, clockwise
 * front faces, depth clipping on and no depth bias. Each is stored at its Direct3D cull value
 * minus 1: None, Front and Back (1, 2, 3) land in slots 0, 1 and 2. GetState indexes with the
 * engine's CullMode value minus 1, so that enum must use the same 1 to 3 numbering.
 */
using System;
using Torrarex.GameEngine.Rendering;
using SharpDX.Direct3D11;
using CullMode = SharpDX.Direct3D11.CullMode;

namespace Torrarex.SharpDXEngine.Rendering.Providers
{
    public class RasterizerStateProvider : IDisposable
    {
        private readonly RasterizerState[] _rasterizerStates;
        public RasterizerStateProvider(Device device)
        {
            _rasterizerStates = new RasterizerState[3];
            CreateStates(device);
        }

        private void CreateStates (Device device)
        {
            var rsd = new RasterizerStateDescription
            {
                FillMode = FillMode.Solid,
                CullMode = CullMode.Back,
                IsFrontCounterClockwise = false,
                DepthBias = 0,
                SlopeScaledDepthBias = 0.0f,
                DepthBiasClamp = 0.0f,
                IsDepthClipEnabled = true,
                IsScissorEnabled = false,
                IsMultisampleEnabled = false,
                IsAntialiasedLineEnabled = false,
            };

            rsd.CullMode = CullMode.None;
            _rasterizerStates[(int)CullMode.None - 1] = new RasterizerState(device, rsd);

            rsd.CullMode = CullMode.Back;
            _rasterizerStates[(int)CullMode.Back - 1] = new RasterizerState(device, rsd);

            rsd.CullMode = CullMode.Front;
            _rasterizerStates[(int)CullMode.Front - 1] = new RasterizerState(device, rsd);
        }

        public RasterizerState GetState(Torrarex.GameEngine.Rendering.CullMode cullMode)
        {
            return _rasterizerStates[(int)cullMode - 1];
        }

        /// <summary>
        /// The constructor fills all three slots, so every entry disposed here exists.
        /// </summary>
        public void Dispose()
        {
            var length = _rasterizerStates.Length;
            for (var i = 0; i < length; i++)
                _rasterizerStates[i].Dispose();
        }
    }
}
