/*
 * Builds 16 sampler states, one for each pair of address mode and smoothing mode. GetState returns
 * one by indexing with the integer values of the engine enums, which must lie in 0 to 3. Only U
 * and V addressing vary; W stays clamped. Dispose releases all 16.
 */
using System;
using Torrarex.GameEngine.Rendering;
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;

namespace Torrarex.SharpDXEngine.Rendering.Providers
{
    public class SamplerStateProvider : IDisposable
    {
        private readonly SamplerState[,] _samplerStates;
        public SamplerStateProvider(Device device)
        {
            _samplerStates = new SamplerState[4, 4];
            CreateStates(device);
        }

        private void CreateStates (Device device)
        {
            // Anisotropy is 8 above feature level 9_1 and 2 at it, and matters only for the
            // anisotropic filter. The LOD range is unbounded and the border colour is transparent
            // black.
            var ssd = new SamplerStateDescription
            {
                Filter = Filter.MinMagMipPoint,
                AddressU = TextureAddressMode.Clamp,
                AddressV = TextureAddressMode.Clamp,
                AddressW = TextureAddressMode.Clamp,
                MaximumLod = float.MaxValue,
                MinimumLod = float.MinValue,
                MipLodBias = 0.0f,
                MaximumAnisotropy = device.FeatureLevel > FeatureLevel.Level_9_1 ? 8 : 2,
                ComparisonFunction = Comparison.Never,
                BorderColor = new Color4(0f,0f,0f,0f)
            };

            for (var i = 0; i < 4; i++)
            {
                // Wrap is tested first. Mirror and Border map to their Direct3D modes, and any
                // other value clamps.
                if (i == (int)TextureSamplerAddressMode.Wrap)
                {
                    ssd.AddressU = TextureAddressMode.Wrap;
                    ssd.AddressV = TextureAddressMode.Wrap;
                }
                else
                {
                    ssd.AddressU = i == (int)TextureSamplerAddressMode.Mirror ? TextureAddressMode.Mirror : i == (int)TextureSamplerAddressMode.Border ? TextureAddressMode.Border : TextureAddressMode.Clamp;
                    ssd.AddressV = ssd.AddressU;
                }
                for (var j = 0; j < 4; j++)
                {
                    switch (j)
                    {
                        case (int)TextureSamplerSmoothingMode.Point:
                            ssd.Filter = Filter.MinMagMipPoint; 
                            break;
                        // Box filters bilinearly within one mip level, while Linear also blends
                        // between mip levels.
                        case (int)TextureSamplerSmoothingMode.Box:
                            ssd.Filter = Filter.MinMagLinearMipPoint; 
                            break;
                        case (int)TextureSamplerSmoothingMode.Linear:
                            ssd.Filter = Filter.MinMagMipLinear;
                            break;
                        case (int)TextureSamplerSmoothingMode.Anisotropic:
                            ssd.Filter = Filter.Anisotropic;
                            break;
                    }
                    // Index [i, j] is the address mode value and then the smoothing mode value,
                    // the same order GetState uses.
                    _samplerStates[i, j] = new SamplerState(device, ssd);
                }
            }
        }

        public SamplerState GetState(TextureSamplerAddressMode addressMode, TextureSamplerSmoothingMode smoothingMode)
        {
            return _samplerStates[(int)addressMode, (int)smoothingMode];
        }

        public void Dispose()
        {
            for (var i = 0; i < 4; i++)
                for(var j = 0; j < 4; j++)
                    _samplerStates[i, j].Dispose();
        }
    }
}
