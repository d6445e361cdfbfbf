/*
 * Groups the four pipeline-state providers (blend, rasterizer, depth-stencil and sampler) in one
 * container. Each provider is built from the device manager's Direct3D device, so that device must
 * already exist when this object is constructed. Dispose releases each provider in turn and then
 * clears the references.
 */
using Torrarex.SharpDXEngine.Rendering.Providers;
using System;

namespace Torrarex.SharpDXEngine.Rendering.Core
{
   public class RenderObjectProviders : IDisposable
   {
      public BlendStateProvider BlendStateProvider { get; private set; }

      public RasterizerStateProvider RasterizerStateProvider { get; private set; }

      public DepthStencilStateProvider DepthStencilStateProvider { get; private set; }

      public SamplerStateProvider SamplerStateProvider { get; private set; }

      public RenderObjectProviders(RenderDeviceManager deviceManager)
      {
         BlendStateProvider = new BlendStateProvider(deviceManager.Device3D);
         RasterizerStateProvider = new RasterizerStateProvider(deviceManager.Device3D);
         DepthStencilStateProvider = new DepthStencilStateProvider(deviceManager.Device3D);
         SamplerStateProvider = new SamplerStateProvider(deviceManager.Device3D);
      }

      public void Dispose()
      {
         BlendStateProvider.Dispose();
         RasterizerStateProvider.Dispose();
         DepthStencilStateProvider.Dispose();
         SamplerStateProvider.Dispose();

         // Nulling the properties drops the references to the released providers.
         BlendStateProvider = null;
         RasterizerStateProvider = null;
         DepthStencilStateProvider = null;
         SamplerStateProvider = null;
      }
   }
}
