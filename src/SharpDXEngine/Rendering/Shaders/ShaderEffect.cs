/*
 * Loads one vertex/pixel shader pair per rendering technique and, before each draw, binds the pair
 * together with its constant buffers. Load queues callbacks and runs one LoadAsync per effect.
 * LoadAsync creates both dynamic constant buffers and then awaits the subclass's
 * LoadAsyncInternal. InitializeTechniqueAsync fills one technique slot from two resources loaded
 * one after the other. Apply and ApplyInstances both go through PrepareApply, which sets the
 * shaders and the per-frame and light buffers; each then fills its own constants through the
 * subclass and binds them to the per-object slot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Torrarex.GameEngine.Core;
using Torrarex.GameEngine.Rendering;
using Torrarex.SharpDXEngine.Rendering.Core;
using Torrarex.Win10.Core.Performance;
using Torrarex.Win10.Core.Resources;
using Torrarex.Win10.Core.Storage;
using Torrarex.Win10.Core.Storage.Obsolete;
using Torrarex.Win10.Core.Utils;
using Windows.Storage;
using Windows.Storage.Streams;
using SharpDX.Direct3D11;
using System.Runtime.CompilerServices;

namespace Torrarex.SharpDXEngine.Rendering.Shaders
{
    public abstract class ShaderEffect<TConstants, TInstancedConstants> : DisposableComponent, IShaderEffect
        where TConstants : struct
        where TInstancedConstants : struct
	{
		// Support for immediate loading
		private List<Action<IEffect>> LoadedCallbacks;
		/// <summary>
		/// True from the first Load call until LoadAsync finishes; any Load call in that window
		/// only queues its callback.
		/// </summary>
		public bool IsLoading { get; private set; }
		public bool IsLoaded { get; private set; }

		// Per object, in-editor constants (customizable per material)
		private TConstants Constants;
		/// <summary>
		/// One struct shared by all instances: each ReadInstanceConstants call gets it by ref with
		/// its instance index, and it is uploaded once after the loop.
		/// </summary>
		private TInstancedConstants InstancedConstants;

		/// <summary>
		/// Indexed by ShaderTechnique value. A null slot means the technique was never initialized,
		/// so the Get*Shader methods return null and PrepareApply refuses to draw.
		/// </summary>
		private ShaderTechniqueData[] Techniques = new ShaderTechniqueData[(int)ShaderTechnique.Num];
		
		// Per object, not directly in-editor customizable
		private DynamicConstantBuffer<TConstants> ConstantBuffer;
		/// <summary>
		/// Both buffers are null until Load runs, and are disposed with this component through
		/// ToDispose.
		/// </summary>
		private DynamicConstantBuffer<TInstancedConstants> InstancedConstantBuffer;

		// Per frame, variable between 2D and 3D
		private readonly ConstantBufferBinding PerFrameConstantsBinding;

		// Per object, constant across all renderers
		private readonly ConstantBufferBinding PerObjectConstantsBinding;

		// Light data is constant throughout a frame: it's owned by RenderContext.
		// We can't just keep a pointer to it, since a RenderContext is used in both 2D and 3D rendering,
		// which are done in parallel. Thus, we request it from the active RenderContext, and bind it
		// to the slot we want.
		private readonly ConstantBufferBinding LightDataConstantsBinding;

		protected const string InitializerPrefix = "SharpDXEngine\\";

		/// <summary>
		/// Runs after both constant buffers exist; Load reports completion only when this task has
		/// finished.
		/// </summary>
		protected abstract Task LoadAsyncInternal();

		/// <summary>
		/// Called on every Apply with the Constants field by ref, so any field the subclass does
		/// not write keeps its value from the previous draw.
		/// </summary>
		protected abstract void ReadConstants(IRenderer renderer, IMaterial material, ShaderTechnique technique, ref TConstants constants);
		protected abstract void ReadInstanceConstants(
			int instanceIndex,
			IRenderer renderer, IMaterial material, ShaderTechnique technique,
			ref TInstancedConstants constants);


		/// <summary>
		/// Passing ConstantBufferBinding.None for the per-frame or light binding makes PrepareApply
		/// skip binding that buffer.
		/// </summary>
		protected ShaderEffect(ConstantBufferBinding perFrameConstantsBinding, ConstantBufferBinding perObjectConstantsBinding, ConstantBufferBinding lightDataConstantsBinding)
		{
			IsLoaded = false;
			IsLoading = false;

			PerFrameConstantsBinding = perFrameConstantsBinding;
			PerObjectConstantsBinding = perObjectConstantsBinding;
			LightDataConstantsBinding = lightDataConstantsBinding;
			LoadedCallbacks = new List<Action<IEffect>>();
		}

		public ShaderResourcePackage GetVertexShader(ShaderTechnique technique)
		{
			var tech = Techniques[(int)technique];
			if (tech != null)
				return tech.VertexShaderData;
			return null;
		}

		public ShaderResourcePackage GetPixelShader(ShaderTechnique technique)
		{
			var tech = Techniques[(int)technique];
			if (tech != null)
				return tech.PixelShaderData;
			return null;
		}

		#region Loading

		/// <summary>
		/// Because this is async void, an exception from LoadAsync does not reach the caller; in
		/// that case the queued callbacks never run and IsLoading stays true.
		/// </summary>
		public async void Load(Action<IEffect> callback)
		{
			if (IsLoaded)
			{
				if (callback != null)
					callback(this);
				return;
			}

			// The callback is queued before the IsLoading check, so the caller that starts the
			// load and any later concurrent caller are all notified by the same loop below.
			if (callback != null)
				LoadedCallbacks.Add(callback);

			if (IsLoading)
				return;

			IsLoading = true;
			await LoadAsync();

			foreach (var cb in LoadedCallbacks)
				cb(this);
			// Clearing the list after notifying makes each callback run only once.
			LoadedCallbacks.Clear();
        }

		async Task LoadAsync()
        {
			ConstantBuffer = ToDispose(new DynamicConstantBuffer<TConstants>());
			InstancedConstantBuffer = ToDispose(new DynamicConstantBuffer<TInstancedConstants>());

			await LoadAsyncInternal();

			// The flags change only after LoadAsyncInternal completes, so IsLoaded never reports a
			// partly initialized effect.
			IsLoading = false;
			IsLoaded = true;
		}

		/// <summary>
		/// The pixel shader request is made only inside the vertex shader's callback. The event
		/// turns the nested callbacks into something that can be awaited.
		/// </summary>
		protected async Task InitializeTechniqueAsync(ShaderTechnique technique, string vertexShaderFilename, string pixelShaderFilename)
		{
            using (var mre = new ManualResetEvent(false))
            {
                bool complete = false;

                EngineManagers.Resources.CreateResource(vertexShaderFilename, vertexShaderFilename, typeof(VertexShaderResourceLoader), FileSource.Installation, (vId, vRes) =>
                {
                    EngineManagers.Resources.CreateResource(pixelShaderFilename, pixelShaderFilename, typeof(PixelShaderResourceLoader), FileSource.Installation, (pId, pRes) =>
                    {
                        InitializeTechnique(technique, vRes, pRes);
                        mre.Set();
                        complete = true;   //after Set: once complete is seen, the event may be disposed
                    });
                });

                // If both callbacks ran synchronously, complete is already true and nothing waits.
                // Otherwise a pool thread blocks on the event, which stays signaled, so WaitOne
                // still returns even if Set happened after this check.
                if (!complete)
                    await Task.Run(() => mre.WaitOne());
            }
        }

		protected void InitializeTechnique(ShaderTechnique technique, ResourceHandle vertexShader, ResourceHandle pixelShader)
		{
			// ShaderTechniqueData reads both shader packages from their handles right away.
			Techniques[(int)technique] = new ShaderTechniqueData(vertexShader, pixelShader);
		}

		#endregion


		/// <summary>
		/// Returns false without touching the per-object slot when the technique has no shaders.
		/// Constants are read and uploaded on every call.
		/// </summary>
		public bool Apply(IRenderer renderer, IMaterial material, ShaderTechnique technique, RenderContext context)
		{
			if (!PrepareApply(renderer, material, technique, context))
				return false;

			// Update dynamic constant buffers
			ReadConstants(renderer, material, technique, ref Constants);
			ConstantBuffer.UpdateValue(ref Constants, context);
			context.State.SetConstantBuffer((int)ConstantBufferIndex.PerObject, PerObjectConstantsBinding, ConstantBuffer.Buffer);

			return true;
		}

		/// <summary>
		/// The two lists are parallel and indexed together. The shaders, the per-frame buffer and
		/// the light data come from the first renderer and material only. Instance data goes into
		/// the same per-object slot that Apply uses, and an empty list returns false.
		/// </summary>
		public bool ApplyInstances(List<IRenderer> renderers, List<IMaterial> materials, ShaderTechnique technique, RenderContext context)
		{
			if (renderers.Count == 0)
				return false;

			if (!PrepareApply(renderers[0], materials[0], technique, context))
				return false;

			// Instance constants

			for (int i = 0; i < renderers.Count; i++)
				ReadInstanceConstants(i, renderers[i], materials[i], technique, ref InstancedConstants);
			InstancedConstantBuffer.UpdateValue(ref InstancedConstants, context);
			context.State.SetConstantBuffer((int)ConstantBufferIndex.PerObject, PerObjectConstantsBinding, InstancedConstantBuffer.Buffer);

			return true;
		}

		/// <summary>
		/// The per-frame buffer follows the renderer's mode: a Mode2D renderer gets
		/// ConstantBufferPerFrame2D, and any other mode gets the 3D buffer.
		/// </summary>
		private bool PrepareApply(IRenderer renderer, IMaterial material, ShaderTechnique technique, RenderContext context)
		{
			// Select current pixel/vertex shader
			var tech = Techniques[(int)technique];
			if (tech == null)
				return false;

			var stateManager = context.State;

			// State update

			var frameCBuffer = renderer.RenderMode == DisplayDimensionMode.Mode2D ? context.ConstantBufferPerFrame2D.Buffer : context.ConstantBufferPerFrame3D.Buffer;
			stateManager.VertexShader = (tech.VertexShaderData.VertexShader);
			stateManager.PixelShader = (tech.PixelShaderData.PixelShader);
			if (PerFrameConstantsBinding != ConstantBufferBinding.None)
				stateManager.SetConstantBuffer((int)ConstantBufferIndex.PerFrame, PerFrameConstantsBinding, frameCBuffer);
			if (LightDataConstantsBinding != ConstantBufferBinding.None)
			{
				// The light collection is refreshed for this material before its buffer is bound,
				// so the bound data matches the material being drawn.
				context.ActiveLightCollection.UpdateForMaterial(material, context);
				stateManager.SetConstantBuffer((int)ConstantBufferIndex.LightData, LightDataConstantsBinding, context.ActiveLightCollection.Buffer);
			}

			return true;
		}
	}

    /// <summary>
    /// Pairs the vertex and pixel shader packages for one technique.
    /// </summary>
    internal class ShaderTechniqueData
    {
        internal ShaderResourcePackage VertexShaderData;
        internal ShaderResourcePackage PixelShaderData;

        internal ShaderTechniqueData(ResourceHandle vertexShader, ResourceHandle pixelShader)
        {
            VertexShaderData = vertexShader.Read<ShaderResourcePackage>();
            PixelShaderData = pixelShader.Read<ShaderResourcePackage>();
        }
    }
}
