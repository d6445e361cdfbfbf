/*
 * Builds a fixed set of Direct3D 11 blend state objects once from a device, stores them in an
 * array slot chosen by each BlendMode's integer value, hands them out by mode and releases them
 * together. The constructor must finish before GetState is used, and the states returned belong to
 * this provider, so callers should not dispose them; after Dispose the array still holds the
 * released objects.
 */
namespace Torrarex.SharpDXEngine.Rendering.Providers {
    using System;
    using SharpDX.Direct3D11;
    using GameEngine.Rendering;

    public class BlendStateProvider : IDisposable {

        public BlendStateProvider(Device device) {
            // Seven slots, one per mode created in CreateStates; each mode's integer value must
            // fall inside this range.
            _blendStates = new BlendState[7];
            CreateStates(device);
        }

        private void CreateStates(Device device) {
            // With blending disabled the factors below have no effect; this state differs from
            // NoBlend only by its write mask, which blocks every color channel.
            BlendStateDescription desc = new BlendStateDescription {
                RenderTarget =
                {
                    [0] = new RenderTargetBlendDescription {
                        IsBlendEnabled = false,
                        // Blend Alpha over DestAlpha:
                        // (color * SourceAlpha) + (backgroundColor * (1 - SourceAlpha))
                        SourceAlphaBlend = BlendOption.SourceAlpha,
                        DestinationAlphaBlend = BlendOption.InverseSourceAlpha,
                        AlphaBlendOperation = BlendOperation.Add,
                        RenderTargetWriteMask = ColorWriteMaskFlags.None,
                    }
                },
            };
            _blendStates[(int) BlendMode.NoColorWrite] = new BlendState(device, desc);

            desc = new BlendStateDescription {
                RenderTarget =
                {
                    [0] = new RenderTargetBlendDescription {
                        IsBlendEnabled = false,
                        // Blend Alpha over DestAlpha:
                        // (color * SourceAlpha) + (backgroundColor * (1 - SourceAlpha))
                        SourceAlphaBlend = BlendOption.SourceAlpha,
                        DestinationAlphaBlend = BlendOption.InverseSourceAlpha,
                        AlphaBlendOperation = BlendOperation.Add,
                        RenderTargetWriteMask = ColorWriteMaskFlags.All,
                    }
                },
            };
            _blendStates[(int) BlendMode.NoBlend] = new BlendState(device, desc);

            desc = new BlendStateDescription {
                RenderTarget =                
                {
                    [0] = new RenderTargetBlendDescription {
                        IsBlendEnabled = true,
                        // Blend Alpha over DestAlpha
                        SourceBlend = BlendOption.SourceAlpha,
                        DestinationBlend = BlendOption.InverseSourceAlpha,
                        BlendOperation = BlendOperation.Add,
                        // And adds it to the current alpha
                        SourceAlphaBlend = BlendOption.SourceAlpha,
                        DestinationAlphaBlend = BlendOption.InverseSourceAlpha,
                        AlphaBlendOperation = BlendOperation.Add,
                        RenderTargetWriteMask = ColorWriteMaskFlags.All,
                    }
                },
            };
            _blendStates[(int) BlendMode.AlphaBlend] = new BlendState(device, desc);

            // Starts from the AlphaBlend description, so blending stays enabled and only the
            // factors change; each created state keeps the settings it was built with.
            desc.RenderTarget[0].SourceBlend = BlendOption.One;
            desc.RenderTarget[0].DestinationBlend = BlendOption.InverseSourceAlpha;
            desc.RenderTarget[0].BlendOperation = BlendOperation.Add;
            // Premultiplied output is src + dst * (1 - srcAlpha): a color of 0.5 with alpha 0.5
            // over a background of 1.0 gives 0.5 + 0.5 = 1.0.
            desc.RenderTarget[0].SourceAlphaBlend = BlendOption.One;
            desc.RenderTarget[0].DestinationAlphaBlend = BlendOption.InverseSourceAlpha;
            desc.RenderTarget[0].AlphaBlendOperation = BlendOperation.Add;
            _blendStates[(int) BlendMode.PremultipliedAlpha] = new BlendState(device, desc);

            desc.RenderTarget[0].SourceBlend = BlendOption.SourceAlpha;
            // Additive output is src * srcAlpha + dst: 0.4 at alpha 0.5 over 0.3 gives 0.2 + 0.3 =
            // 0.5.
            desc.RenderTarget[0].DestinationBlend = BlendOption.One;
            desc.RenderTarget[0].BlendOperation = BlendOperation.Add;
            desc.RenderTarget[0].SourceAlphaBlend = BlendOption.SourceAlpha;
            desc.RenderTarget[0].DestinationAlphaBlend = BlendOption.InverseSourceAlpha;
            desc.RenderTarget[0].AlphaBlendOperation = BlendOperation.Add;
            _blendStates[(int) BlendMode.Add] = new BlendState(device, desc);

            desc.RenderTarget[0].SourceBlend = BlendOption.SourceAlpha;
            desc.RenderTarget[0].DestinationBlend = BlendOption.One;
            // ReverseSubtract takes the source term away from the destination: 0.3 - (0.4 * 0.5) =
            // 0.1.
            desc.RenderTarget[0].BlendOperation = BlendOperation.ReverseSubtract;
            desc.RenderTarget[0].SourceAlphaBlend = BlendOption.SourceAlpha;
            desc.RenderTarget[0].DestinationAlphaBlend = BlendOption.InverseSourceAlpha;
            desc.RenderTarget[0].AlphaBlendOperation = BlendOperation.Add;
            _blendStates[(int) BlendMode.Subtract] = new BlendState(device, desc);

            desc.RenderTarget[0].IsBlendEnabled = true;
            desc.RenderTarget[0].SourceBlend = BlendOption.SourceAlpha;
            desc.RenderTarget[0].DestinationBlend = BlendOption.InverseSourceAlpha;
            desc.RenderTarget[0].BlendOperation = BlendOperation.Add;
            // Color blends as in AlphaBlend, but the Maximum operation keeps the larger alpha: a
            // source of 0.3 over a destination of 0.8 leaves 0.8.
            desc.RenderTarget[0].SourceAlphaBlend = BlendOption.One;
            desc.RenderTarget[0].DestinationAlphaBlend = BlendOption.One;
            desc.RenderTarget[0].AlphaBlendOperation = BlendOperation.Maximum;
            _blendStates[(int) BlendMode.AlphaIn] = new BlendState(device, desc);
        }

        public BlendState GetState(BlendMode blendMode) {
            // A plain array lookup; a mode value outside the seven slots throws
            // IndexOutOfRangeException.
            return _blendStates[(int) blendMode];
        }

        public void Dispose() {
            // Releases every state created in CreateStates.
            for (int i = 0, n = _blendStates.Length; i < n; ++i) {
                _blendStates[i].Dispose();
            }
        }

        /// <summary>
        /// Filled once by the constructor and owned by this provider until Dispose.
        /// </summary>
        private readonly BlendState[] _blendStates = null;
    }
}
