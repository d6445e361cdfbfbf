/*
 * Renders into an offscreen RGBA texture with its own depth-stencil buffer and publishes the
 * texture through a resource package so it can be sampled elsewhere. The constructor fixes the
 * requested size. InitializeInternal supplies the device manager and must run before Reset, Set or
 * Clear, because Reset builds the texture, views and viewport and pushes the texture into the
 * package. Clear uses the three Clear properties, while ClearOnce takes explicit flags for a
 * single call.
 */
using System;
using Torrarex.GameEngine.Core;
using Torrarex.GameEngine.Maths;
using Torrarex.GameEngine.Rendering;
using Torrarex.SharpDXEngine.Rendering.Core;
using Torrarex.SharpDXEngine.Rendering.Textures;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using Format = SharpDX.DXGI.Format;
using Color4 = SharpDX.Color4;

namespace Torrarex.SharpDXEngine.Rendering.RenderTargets
{
	public class Texture2DRenderTarget : RenderTarget
	{
		private RenderDeviceManager _deviceManager;
		private RenderTargetView _renderTargetView;
		private DepthStencilView _depthStencilView;
		private Viewport _viewport;
		private Texture2DResourcePackage _texturePkg;
		private Texture2D _texture2D;
		/// <summary>
		/// Mip levels above 1 turn on mipmap generation for the texture.
		/// </summary>
		private int _mipMapLevels;

		public override string ResourcePath
		{
			get { return _ResourcePath; }
		}

		public bool ClearRender { get; set; }
		public bool ClearDepth { get; set; }
		public bool ClearStencil { get; set; }

		public Texture2DRenderTarget(int width, int height, string resourcePath = "", int mipMapLevels=1)
		{
			NewWidth = width;
			NewHeight = height;
			_ResourcePath = resourcePath;
			_mipMapLevels = mipMapLevels;

			UpdateForSizeChange();

			SizeChanged += OnSizeChanged;

			ClearDepth = true;
			ClearRender = true;
			ClearStencil = true;
		}

		protected override void InitializeInternal(RenderDeviceManager deviceManager)
		{
			_deviceManager = deviceManager;
			// An empty path gets a random GUID, so each unnamed target registers under its own
			// resource key.
			if (String.IsNullOrEmpty(_ResourcePath))
				_ResourcePath = Guid.NewGuid().ToString();
            
			_texturePkg = EngineManagers.Resources.AddResource(_ResourcePath, typeof(TextureResourceLoader), new Texture2DResourcePackage(_deviceManager)).Read<Texture2DResourcePackage>();

			Reset(deviceManager);
		}

        /// <summary>
        /// Releases the previous texture and views, then recreates them at the current Width and
        /// Height.
        /// </summary>
        public override void Reset(IRenderDeviceManager devices)
        {
            if (_texture2D != null)
            {
                _texture2D.Dispose();
                _texture2D = null;
            }

            if (_renderTargetView != null)
            {
                _renderTargetView.Dispose();
                _renderTargetView = null;
            }

            if (_depthStencilView != null)
            {
                _depthStencilView.Dispose();
                _depthStencilView = null;
            }
			
			// In Direct3D 11, GenerateMipMaps needs both render-target and shader-resource
			// binding, and this description sets both.
			var textureDescription = new Texture2DDescription()
			{
				ArraySize = 1,
				BindFlags = BindFlags.RenderTarget | BindFlags.ShaderResource,
				CpuAccessFlags = CpuAccessFlags.None,
				Format = Format.R8G8B8A8_UNorm,
				Width = Width,
				Height = Height,
				MipLevels = _mipMapLevels,
				OptionFlags = _mipMapLevels > 1 ? ResourceOptionFlags.GenerateMipMaps : ResourceOptionFlags.None,
				SampleDescription = new SampleDescription(1, 0),
				Usage = ResourceUsage.Default
			};

			var depthBufferDescription = new Texture2DDescription()
			{
				Format = Format.D24_UNorm_S8_UInt,
				ArraySize = 1,
				MipLevels = 1,
				Width = Width,
				Height = Height,
				SampleDescription = new SampleDescription(1, 0),
				BindFlags = BindFlags.DepthStencil,
			};

			var depthStencilViewDescription = new DepthStencilViewDescription()
			{
				Dimension = DepthStencilViewDimension.Texture2D
			};

			_texture2D = ToDispose(new Texture2D(_deviceManager.Device3D, textureDescription));
	        _renderTargetView = ToDispose(new RenderTargetView(((RenderDeviceManager)(devices)).Device3D, _texture2D));
			_viewport = new Viewport(0, 0, Width, Height);

			// The depth texture is released once its view exists; the view holds its own reference
			// to it.
			using(var depthBuffer = new Texture2D(((RenderDeviceManager)(devices)).Device3D, depthBufferDescription))
				_depthStencilView = ToDispose(new DepthStencilView(((RenderDeviceManager)(devices)).Device3D, depthBuffer, depthStencilViewDescription));

			// Publishing the new texture lets holders of the package sample the recreated surface.
			_texturePkg.UpdateTexture(_texture2D, null, true);
			
			base.Reset(devices);
        }

        public override void Set(RenderDeviceManager deviceManager, bool enableRenderView, bool enableDepthStencilView)
        {
            // Either view can be left unbound by passing false for it.
            deviceManager.Context3D.OutputMerger.SetTargets(enableDepthStencilView ? _depthStencilView : null, enableRenderView ? _renderTargetView : null);

            deviceManager.Context3D.Rasterizer.SetViewport(_viewport);
        }

        public override void Clear(RenderDeviceManager deviceManager)
        {
            Clear(deviceManager, ClearRender, ClearDepth, ClearStencil);
        }

		public void ClearOnce(bool clearRender, bool clearDepth, bool clearStencil)
		{
			Clear(_deviceManager, clearRender, clearDepth, clearStencil);
		}

		/// <summary>
		/// Nothing is presented, because the output stays in the texture.
		/// </summary>
		public override void Present()
		{
			
		}

		public override void Clear(RenderDeviceManager deviceManager, bool clearRender, bool clearDepth, bool clearStencil)
		{
			if (clearRender)
				deviceManager.Context3D.ClearRenderTargetView(_renderTargetView, new Color4(ClearColor.ToAbgr()));

			// Depth clears to 1.0 and stencil to 0; this step does nothing when neither is
			// requested or no depth-stencil view exists.
			if (!clearDepth && !clearStencil || _depthStencilView == null)
				return;

			var flags = DepthStencilClearFlags.None;

			if (clearDepth)
				flags |= DepthStencilClearFlags.Depth;

			if (clearStencil)
				flags |= DepthStencilClearFlags.Stencil;

			deviceManager.Context3D.ClearDepthStencilView(_depthStencilView, flags, 1.0f, 0);
		}

		/// <summary>
		/// Keeps the viewport at the new Width and Height.
		/// </summary>
		private void OnSizeChanged(object sender, EventArgs eventArgs)
		{
			_viewport.Width = Width;
			_viewport.Height = Height;
		}

		/// <summary>
		/// Unhooks the size handler, releases the render target view and drops the package
		/// reference before base disposal.
		/// </summary>
		protected override void DisposeInternal()
		{
			SizeChanged -= OnSizeChanged;

			SafeDispose(ref _renderTargetView);
			_texturePkg = null;

			base.DisposeInternal();
		}
	};
}
