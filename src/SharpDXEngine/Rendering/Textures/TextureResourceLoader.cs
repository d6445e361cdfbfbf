/*
 * Loads Texture2D resources from the installed app package. A resource file name is mapped to a
 * path in the main resource map, the file is opened for sequential reading without blocking, and
 * the stream is handed to a Texture2DResourcePackage. The package reports back through the
 * loader's callback once it has finished. If opening the file or the stream fails, the callback
 * receives null instead of a package.
 */
using System;
using System.IO;
using Torrarex.GameEngine.Core;
using Torrarex.GameEngine.Rendering;
using Torrarex.SharpDXEngine.Rendering.Core;
using Torrarex.Win10.Core.Resources;
using Torrarex.Win10.Core.Storage;
using Torrarex.Win10.Core.Storage.Obsolete;
using Windows.ApplicationModel.Resources.Core;
using Windows.Storage;
using Windows.Storage.Streams;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using SharpDX;

namespace Torrarex.SharpDXEngine.Rendering.Textures
{
	public class TextureResourceLoader : ResourceLoader<Texture2DResourcePackage>
	{
		public override string TypeName
		{
			get { return "Texture2D"; }
		}

		private RenderDeviceManager DeviceManager;

		public TextureResourceLoader(RenderDeviceManager deviceManager)
			: base(FileManager.Current, EngineManagers.Resources)
		{
			DeviceManager = deviceManager;
		}

		protected override void LoadResource(string resourceFile, string id, string extension, object options, FileSource fileSource, Action<string, object> callback)
		{
			var resourceMap = ResourceManager.Current.MainResourceMap;

			// For example, "Textures\\Stone.png" becomes "Files/Textures/Stone.png".
			string path = (@"Files/" + resourceFile.Replace('\\', '/'));

			// This lookup runs synchronously on the caller's thread, outside the fault handling in
			// the continuations below.
			var uri = resourceMap[path].Resolve();

			// A faulted task passes null to the callback, so callers are not left waiting on a
			// file that could not be opened.
			uri.GetValueAsFileAsync().AsTask().ContinueWith((fileTask, o) =>
			{
				if (fileTask.IsFaulted)
				{
					if (callback != null) callback(id, null);
					return;
				}
				fileTask.Result.OpenSequentialReadAsync().AsTask().ContinueWith((streamTask, o1) =>
				{
					if (streamTask.IsFaulted)
					{
						if (callback != null) callback(id, null);
						return;
					}
					var managedStream = streamTask.Result.AsStreamForRead();
					LoadResource(managedStream, id, extension, options, callback);
					return;
				}, null);
				return;
			}, null);
		}

		protected override void LoadResource(Stream stream, string id, string extension, object options, Action<string, object> callback)
		{
			// The options are cast with as, so any object that is not a TextureLoadingOptions
			// arrives as null.
			var package = new Texture2DResourcePackage(DeviceManager, extension, options as TextureLoadingOptions);
			package.Initialize(stream, () =>
			{
				// The stream is disposed only after Initialize signals it is done, and always
				// before the callback receives the package.
				stream.Dispose();
				if (callback != null) callback(id, package);
				return;
			});
		}

		/// <summary>
		/// Unloading disposes the package, which releases its texture.
		/// </summary>
		protected override void UnloadResource(Texture2DResourcePackage resource)
		{
			resource.Dispose();
		}
	}
}
