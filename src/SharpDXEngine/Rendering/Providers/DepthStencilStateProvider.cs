/*
 * Builds, once per device, every depth-stencil state the engine can ask for: 4 depth modes by 4
 * stencil write modes by 5 stencil test modes, 80 states in all. GetState returns one by indexing
 * with the integer values of the engine enums. Those enums must therefore number their members 0
 * to 3, 0 to 3 and 0 to 4. Dispose releases all 80.
 */
using System;
using Torrarex.GameEngine.Rendering;
using SharpDX.Direct3D11;
using System.Linq;

namespace Torrarex.SharpDXEngine.Rendering.Providers
{
    public class DepthStencilStateProvider :IDisposable
    {
        private readonly DepthStencilState[ , , ] _depthStencilStates;
        public DepthStencilStateProvider(Device device)
        {
            _depthStencilStates = new DepthStencilState[4, 4, 5];
            CreateStates(device);
        }

        private void CreateStates (Device device)
        {
            var dsd = new DepthStencilStateDescription();
            // Both tables are indexed by the DepthBufferUsage value: 0 neither tests nor writes, 1
            // tests without writing, 2 tests and writes, and 3 sets a full write mask with testing
            // off.
            var writeMasks = new[]
            { DepthWriteMask.Zero, DepthWriteMask.Zero, DepthWriteMask.All, DepthWriteMask.All };

            var depthSetting = new[] { false, true, true, false };

            dsd.IsDepthEnabled = true;
            dsd.DepthWriteMask = DepthWriteMask.All;
            // The depth comparison and the stencil masks set here stay the same in every state;
            // the loop overwrites the rest.
            dsd.DepthComparison = Comparison.Less;

            dsd.IsStencilEnabled = false;
            dsd.StencilReadMask = 0xFF;
            dsd.StencilWriteMask = 0xFF;
            
            dsd.BackFace = new DepthStencilOperationDescription
            {
                Comparison = Comparison.Never,
                PassOperation = StencilOperation.Keep,
                FailOperation = StencilOperation.Keep,
                DepthFailOperation = StencilOperation.Keep
            };

            dsd.FrontFace = new DepthStencilOperationDescription
            {
                Comparison = Comparison.Never,
                PassOperation = StencilOperation.Keep,
                FailOperation = StencilOperation.Keep,
                DepthFailOperation = StencilOperation.Keep
            };

            for (var i = 0; i < 4; i++)
                for (var j = 0; j < 4; j++)
                    for (var k = 0; k < 5; k++)
                    { 
                        dsd.DepthWriteMask = writeMasks[i];
                        dsd.IsDepthEnabled = depthSetting[i];
                        // Stencil is off only for the pair where both the write and the test enum
                        // values are 0.
                        dsd.IsStencilEnabled = j != 0 || k != 0;
                        SetStencilOperation(ref dsd.FrontFace, (StencilBufferWrite)j, (StencilBufferTest)k);
                        // Front and back faces get the same stencil behaviour.
                        dsd.BackFace = dsd.FrontFace;
                        _depthStencilStates[i, j, k] = new DepthStencilState(device, dsd);
                    }
        }

        private void SetStencilOperation(ref DepthStencilOperationDescription dsod, StencilBufferWrite stencilBufferWrite, StencilBufferTest stencilBufferTest)
        {
            // Only a passing stencil test can change the buffer; stencil or depth failures keep
            // the stored value.
            dsod.FailOperation = StencilOperation.Keep;
            dsod.DepthFailOperation = StencilOperation.Keep;
            dsod.PassOperation = GetPassOperation(stencilBufferWrite);
            dsod.Comparison = GetComparison(stencilBufferTest);
        }

        private SharpDX.Direct3D11.Comparison GetComparison(Torrarex.GameEngine.Rendering.StencilBufferTest stencilBufferTest)
        {
            switch (stencilBufferTest)
            {
                case GameEngine.Rendering.StencilBufferTest.Always: return Comparison.Always;
                case GameEngine.Rendering.StencilBufferTest.Equal: return Comparison.Equal;
                // Direct3D compares the reference value against the stored value, so its Less
                // passes when the reference is below what is stored. The engine's Greater and Less
                // map across accordingly.
                case GameEngine.Rendering.StencilBufferTest.Greater: return Comparison.Less;
                case GameEngine.Rendering.StencilBufferTest.Less: return Comparison.Greater;
                case GameEngine.Rendering.StencilBufferTest.NotEqual: return Comparison.NotEqual;
            }
            // A test value with no case here throws. CreateStates asks for every value from 0 to
            // 4, so construction fails if any of them is missing.
            throw new Exception("Test mode not supported");
        }

        private SharpDX.Direct3D11.StencilOperation GetPassOperation(StencilBufferWrite stencilBufferWrite)
        {
            switch (stencilBufferWrite)
            {
                case StencilBufferWrite.Decr: return StencilOperation.DecrementAndClamp;
                case StencilBufferWrite.Incr: return StencilOperation.IncrementAndClamp;
                case StencilBufferWrite.Invert: return StencilOperation.Invert;
                case StencilBufferWrite.Keep: return StencilOperation.Keep;
            }
            throw new Exception("Write mode not supported");
        }

        public DepthStencilState GetState(DepthBufferUsage depthMode, StencilBufferWrite stencilWrite, StencilBufferTest stencilTest)
        {
            // An enum value outside the array's range throws IndexOutOfRangeException.
            return _depthStencilStates[(int)depthMode, (int)stencilWrite, (int)stencilTest];
        }

        public void Dispose()
        {
            for (var i = 0; i < 4; i++)
                for (var j = 0; j < 4; j++)
                    for (var k = 0; k < 5; k++)
                        _depthStencilStates[i, j, k].Dispose();
        }
    }
}
