/*
 * Presents the engine's swap chain through a XAML SwapChainPanel and keeps its size and view state
 * in step with the core window. UI-bound work, such as attaching the swap chain, reading window
 * bounds and subscribing to SizeChanged and DpiChanged, is marshalled through UITask and waited
 * on. Size and DPI events capture the new bounds and orientation, then apply them directly, or
 * through ActionQueue when it is enabled. While a change is applied, a flag makes the size
 * properties return the captured values to UpdateForSizeChange.
 */
using System;
using Torrarex.GameEngine.Rendering;
using Torrarex.Win10.Core.GameRender;
using Torrarex.Win10.Core.Helpers;
using Torrarex.Win10.Core.Threading;
using SharpDX.DXGI;
using SharpDX.Direct3D11;
using Device1 = SharpDX.Direct3D11.Device1;
using ComObject = SharpDX.ComObject;
using Windows.Graphics.Display;
using Windows.UI.Core;
using Windows.UI.Xaml;

namespace Torrarex.SharpDXEngine.Rendering.RenderTargets
{
	public class SwapChainPanelBackBufferTarget : SwapChainBackBufferTarget
	{
		private ISwapChainPanelNative _nativePanel;

		/// <summary>
		/// Outside a pending change, the width is the window bounds scaled by Dpi/96, read on the
		/// UI thread and waited for; for example, a width of 1280 at Dpi 144 gives 1920.
		/// </summary>
		protected override int SwapChainWidth
		{
			get
			{
				if (_SizeOrDpiChanged)
					return NewWidth;
					
				return UITask.Run(
								() => (int)(Window.Current.CoreWindow.Bounds.Width * Dpi / 96.0)).Result;
			}
		}

		protected override int SwapChainHeight
		{
			get
			{
				if (_SizeOrDpiChanged)
					return NewHeight;

				return UITask.Run(
								() => (int)(Window.Current.CoreWindow.Bounds.Height * Dpi / 96.0)).Result;
			}
		}

		public SwapChainPanelBackBufferTarget(IGameRenderer panel)
			: base(96)
		{
			// Runs on the UI thread and blocks the constructor until the panel is bound, the
			// initial view state and unscaled bounds are recorded, and both events are hooked.
			UITask.Run(() => {
									ChangeRenderPanel(panel);
									var displayInformation = DisplayHelper.DisplayInformation;
									var window = Window.Current.CoreWindow;

									ViewState = ToDisplayViewState(AppViewHelper.ViewState, displayInformation.CurrentOrientation);
									NewWidth = (int)(window.Bounds.Width);
									NewHeight = (int)(window.Bounds.Height);
									window.SizeChanged += HandleCoreWindowSizeChanged;
									displayInformation.DpiChanged += HandleDpiChanged;
								}).Wait();
		}

		protected override void CreateSwapChainDescription(out SwapChainDescription1 desc)
		{
			base.CreateSwapChainDescription(out desc);
            desc.Scaling = SharpDX.DXGI.Scaling.Stretch;
		}

		protected override SwapChain1 CreateSwapChain(Factory2 factory, Device1 device, SwapChainDescription1 swapChainDesc)
		{
			// The new swap chain is handed to the panel on the UI thread whenever a panel is
			// bound.
			var swapChain = new SwapChain1(factory, device, ref swapChainDesc, null);

			if(_nativePanel != null)
				UITask.Run(() => _nativePanel.SwapChain = swapChain).Wait();
			
			return swapChain;
		}

		private void HandleDpiChanged(DisplayInformation displayInformation, object args)
		{
			// The values are read at event time, so a deferred ApplyNewDisplaySize uses them
			// rather than the window's later state.
			var width = (int)(Window.Current.CoreWindow.Bounds.Width);
			var height = (int)(Window.Current.CoreWindow.Bounds.Height);
			var orientations = displayInformation.CurrentOrientation;

			if (ActionQueue.Instance.IsEnabled())
				ActionQueue.Instance.Enqueue(() => ApplyNewDisplaySize(width, height, orientations));
			else
				ApplyNewDisplaySize(width, height, orientations);
		}

		private void HandleCoreWindowSizeChanged(CoreWindow sender, WindowSizeChangedEventArgs args)
		{
			var width = (int) (sender.Bounds.Width);
			var height = (int) (sender.Bounds.Height);
			var orientations = DisplayHelper.DisplayInformation.CurrentOrientation;

			if(ActionQueue.Instance.IsEnabled())
				ActionQueue.Instance.Enqueue(() => ApplyNewDisplaySize(width, height, orientations));
			else
				ApplyNewDisplaySize(width, height, orientations);
		}

		private void ApplyNewDisplaySize(int width, int height, DisplayOrientations orientations)
		{
			NewWidth = width;
			NewHeight = height;
			ViewState = ToDisplayViewState(AppViewHelper.ViewState, orientations);
			// The flag is set only for the duration of UpdateForSizeChange.
			_SizeOrDpiChanged = true;

			UpdateForSizeChange();

			_SizeOrDpiChanged = false;
		}

		protected override void DisposeInternal()
		{
			// The handlers are removed on the UI thread before base disposal.
			UITask.Run(() => {
									Window.Current.CoreWindow.SizeChanged -= HandleCoreWindowSizeChanged;
									DisplayHelper.DisplayInformation.DpiChanged -= HandleDpiChanged;
								}).Wait();
			base.DisposeInternal();
		}

		protected override void OnEnabled()
		{
			if (_nativePanel != null)
				UITask.Run(() => _nativePanel.SwapChain = SwapChain).Wait();
		
			base.OnEnabled();
		}

		protected override void OnDisabled()
		{
			if (_nativePanel != null) 
				_nativePanel.SwapChain = null;
			
			base.OnDisabled();
		}

		/// <summary>
		/// Combines the app view state and the orientation into flags. An unknown app view throws
		/// NotSupportedException, while an orientation not listed adds nothing. Example:
		/// FullScreenLandscape with LandscapeFlipped gives Default | FullScreen | Horizontal |
		/// LandscapeFlipped.
		/// </summary>
		private DisplayViewState ToDisplayViewState(States appView, DisplayOrientations currentOrientation)
		{
			var result = DisplayViewState.Default;

			switch (appView)
			{
				case States.Filled:
					result |= DisplayViewState.Filled;
					break;
				case States.FullScreenLandscape:
					result |= DisplayViewState.FullScreen | DisplayViewState.Horizontal;
					break;
				case States.FullScreenPortrait:
					result |= DisplayViewState.FullScreen;
					break;
				case States.Snapped:
					result |= DisplayViewState.Snapped;
					break;
				default:
					throw new NotSupportedException("appView");
			}

			switch (currentOrientation)
			{
				case DisplayOrientations.Landscape:
					result |= DisplayViewState.Landscape;
					break;
				case DisplayOrientations.LandscapeFlipped:
					result |= DisplayViewState.LandscapeFlipped;
					break;
				case DisplayOrientations.Portrait:
				case DisplayOrientations.PortraitFlipped:
					result |= DisplayViewState.Portrait;
					break;
			}

			return result;
		}

		/// <summary>
		/// Detaches the swap chain from the old panel and queries ISwapChainPanelNative from the
		/// new renderer's panel, or uses null when there is no renderer. If this target is enabled,
		/// it reattaches the swap chain right away.
		/// </summary>
		internal void ChangeRenderPanel(IGameRenderer gameRenderer)
		{
			if (_nativePanel != null)
				_nativePanel.SwapChain = null;
			_nativePanel = gameRenderer == null ? null : ComObject.As<ISwapChainPanelNative>(gameRenderer.RenderPanel);

			if (_nativePanel != null && Enabled)
				OnEnabled();
		}
	}
}
