/*
 * Holds a Direct3D 11 texture, its shader resource view and an optional collision bitmap, so the
 * engine can draw a texture and hit-test its pixels. A package gets its objects in one of three
 * ways: Initialize decodes an image stream and hands the result to UpdateTexture, a constructor
 * takes a ready texture, or a constructor copies the objects of another package once that
 * package's handle reports loaded. On DeviceChange, a package that owns its texture copies the
 * pixels through a staging texture onto the new device. A package that refers to another re-reads
 * that package's current objects instead. DisposeInternal detaches both handlers and releases only
 * the objects the package owns.
 */
using System;
using System.IO;
using Torrarex.GameEngine.Core;
using Torrarex.GameEngine.Maths;
using Torrarex.GameEngine.Rendering;
using Torrarex.GameEngine.Resources;
using Torrarex.SharpDXEngine.Rendering.Core;
using Torrarex.Win10.Core.Resources;
using Torrarex.Win10.Core.Utils;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using SharpDX.Toolkit.Graphics;
using Rectangle = Torrarex.GameEngine.Maths.Rectangle;
using Vector2 = Torrarex.GameEngine.Maths.Vector2;
using Texture2D = SharpDX.Direct3D11.Texture2D;
using Device1 = SharpDX.Direct3D11.Device1;
using Resource = SharpDX.Direct3D11.Resource;
using MapFlags = SharpDX.Direct3D11.MapFlags;

namespace Torrarex.SharpDXEngine.Rendering.Textures
{
    public class Texture2DResourcePackage : FinalizerDisposableComponent, ITexture2DResourcePackage
    {
        /// <summary>
        /// Shared by all packages; the base constructor runs on every construction path and
        /// post-increments it, so the first package gets Id 0, the next 1, and so on.
        /// </summary>
        private static int IdCounter = 0;

        public int Id
        {
            get;
            private set;
        }

        /// <summary>
        /// Set only by UpdateTexture, from its forceTextureFrameUpdate argument; Initialize passes
        /// false.
        /// </summary>
        public bool UpdateFrame
        {
            get;
            private set;
        }

        private RenderDeviceManager _renderDeviceManager;
        public RenderDeviceManager RenderDeviceManager
        {
            get { return _renderDeviceManager; }
        }

        private readonly string Extension;
        private readonly TextureLoadingOptions LoadingOptions;

        /// <summary>
        /// Stays Guid.Empty while the package owns its objects. The referencing constructor sets it
        /// when the referenced handle loads. UpdateColisionData and DisposeInternal test it to
        /// decide whether to dispose shared objects, and OnDeviceChangeReferencedTexture uses it to
        /// look the resource up again.
        /// </summary>
        private Guid _referenceResourceHandleId;

        /// <summary>
        /// UpdateTexture resets this to cover the whole texture, while the referencing constructor
        /// takes it from the caller; Frame exposes only its size.
        /// </summary>
        public Rectangle BaseFrame;

        private Texture2D _Texture;
        public Texture2D Texture
        {
            get { return _Texture; }
            private set { _Texture = value; }
        }

        public Texture2DDescription Description
        {
            get;
            private set;
        }

        /// <summary>
        /// Description is a struct left at its default until a texture is loaded, so Width and
        /// Height read 0 before that.
        /// </summary>
        public int Width
        {
            get { return Description.Width; }
        }

        public int Height
        {
            get { return Description.Height; }
        }

        public Vector2 Frame
        {
            get { return new Vector2(BaseFrame.Width, BaseFrame.Height); }
        }

        private ShaderResourceView _ShaderResourceView;
        public ShaderResourceView ShaderResourceView
        {
            get { return _ShaderResourceView; }
            private set { _ShaderResourceView = value; }
        }

        public TextureCollisionData CollisionData
        {
            get;
            private set;
        }

        /// <summary>
        /// Only subscribes OnDeviceChange when a manager is given; the referencing constructor
        /// passes null so that this handler is never attached for it.
        /// </summary>
        public Texture2DResourcePackage(RenderDeviceManager renderDeviceManager)
        {
            Id = IdCounter++;
            _renderDeviceManager = renderDeviceManager;
            if (renderDeviceManager != null)
                renderDeviceManager.DeviceChange += OnDeviceChange;
        }

        public Texture2DResourcePackage(RenderDeviceManager renderDeviceManager, string extension, TextureLoadingOptions options) : this(renderDeviceManager)
        {
            Extension = extension;
            LoadingOptions = options;
        }

        /// <summary>
        /// Sets neither Description nor the view, so Width, Height and ShaderResourceView stay
        /// empty until UpdateTexture runs.
        /// </summary>
        public Texture2DResourcePackage(RenderDeviceManager renderDeviceManager, Texture2D texture) : this(renderDeviceManager)
        {
            CollisionData = null;
            Texture = texture;
        }

        /// <summary>
        /// Takes the device manager from the global render manager and attaches only
        /// OnDeviceChangeReferencedTexture. Texture, view and collision data stay null until the
        /// referenced handle loads.
        /// </summary>
        public Texture2DResourcePackage(ResourceHandle referencedTexture, ref Rectangle baseFrame) : this(null)
        {
            BaseFrame = baseFrame;
            _renderDeviceManager = ((RenderManager)EngineManagers.RenderManager).Devices;
            _renderDeviceManager.DeviceChange += OnDeviceChangeReferencedTexture;

            EventHandler<EventArgs> onLoadedHandler = null;
            // The handler first removes itself so that a later Loaded raise does not copy the
            // referenced objects again.
            onLoadedHandler = (s, args) =>
            {
                referencedTexture.Loaded -= onLoadedHandler;

                var referencedTexture2DResourcePackage = referencedTexture.Read<Texture2DResourcePackage>();
                _referenceResourceHandleId = referencedTexture.Id;
                Texture = referencedTexture2DResourcePackage.Texture;
                _renderDeviceManager = referencedTexture2DResourcePackage.RenderDeviceManager;
                Description = referencedTexture2DResourcePackage.Description;
                CollisionData = referencedTexture2DResourcePackage.CollisionData;
                ShaderResourceView = referencedTexture2DResourcePackage.ShaderResourceView;
            };

            // Subscribing before testing IsLoaded serves an already loaded handle at once. It also
            // catches a load that finishes between the two steps.
            referencedTexture.Loaded += onLoadedHandler;
            if (referencedTexture.IsLoaded)
                onLoadedHandler(this, EventArgs.Empty);
        }

        /// <summary>
        /// Disposes the previous texture and view before taking the new texture and building a view
        /// on the current device. For a 256×128 texture BaseFrame becomes (0, 0, 256, 128).
        /// </summary>
        public void UpdateTexture(Texture2D texture, TextureCollisionData collisionData, bool forceTextureFrameUpdate)
        {
            SafeDispose(ref _Texture);
            SafeDispose(ref _ShaderResourceView);

            CollisionData = collisionData;
            Texture = texture;
            Description = Texture.Description;
            ShaderResourceView = ToDispose(new ShaderResourceView(_renderDeviceManager.Device3D, Texture));
            BaseFrame = new Rectangle(0, 0, Description.Width, Description.Height);
            UpdateFrame = forceTextureFrameUpdate;
        }

        /// <summary>
        /// Returns without action when there is no live view, as before loading or after disposal.
        /// </summary>
        public void ForceGenerateMipMaps()
        {
            if (_ShaderResourceView == null || _ShaderResourceView.IsDisposed)
                return;

            _renderDeviceManager.Context3D.GenerateMips(_ShaderResourceView);
        }

        /// <summary>
        /// With no collision data this reports a hit for any coordinate, even one outside the
        /// texture. With data, coordinates outside Width×Height report no hit.
        /// </summary>
        public bool CheckCollisionBit(int x, int y)
        {
            return CollisionData == null || CollisionData.CheckCollisionBit(x, y, Width, Height);
        }

        /// <summary>
        /// Supplied collision bytes take precedence over generating them. The callback runs only
        /// after UpdateTexture has set the texture, the view and BaseFrame.
        /// </summary>
        internal async void Initialize(Stream stream, Action callback)
        {
            bool generateCollionMap = false;
            byte[] collisionMapData = null;

            if (LoadingOptions != null)
            {
                generateCollionMap = LoadingOptions.GenerateCollionMap;
                collisionMapData = LoadingOptions.CollisionMapData;
            }

            // Create the texture.
            using var img = Image.Load(stream);
            var imageDescription = img.Description;

            // GPU-only texture bound as a shader resource, with one array slice and no
            // multisampling; mip count, format and size come from the decoded image.
            var textureDesc = new Texture2DDescription()
            {
                Usage = ResourceUsage.Default,
                CpuAccessFlags = CpuAccessFlags.None,
                OptionFlags = ResourceOptionFlags.None,
                MipLevels = imageDescription.MipLevels,
                Format = imageDescription.Format,
                Width = imageDescription.Width,
                Height = imageDescription.Height,
                ArraySize = 1,
                SampleDescription = new SampleDescription(1, 0),
                BindFlags = BindFlags.ShaderResource,
            };

            var texture = new Texture2D(_renderDeviceManager.Device3D, textureDesc, img.ToDataBox());

            TextureCollisionData newCollisionMap = null;

            // Generation reads mip 0 of the first slice as raw bytes, and TextureCollisionData
            // reads four bytes per texel with alpha at offset 3.
            if (collisionMapData != null)
            {
                newCollisionMap = new TextureCollisionData(collisionMapData);
            }
            else if (generateCollionMap)
            {
                var textureData = img.GetPixelBuffer(0, 0, 0).GetPixels<byte>();
                newCollisionMap = new TextureCollisionData(textureDesc.Width, textureDesc.Height, textureData);
            }

            img.Dispose();

            UpdateTexture(texture, newCollisionMap, false);

            callback();
        }

        #region Texture2D Manipulation

        /// <summary>
        /// Copies the texture on the old context into a CPU-readable staging copy and maps every
        /// subresource. It then builds the new texture from those mapped boxes on the new device.
        /// Packages with no texture are skipped.
        /// </summary>
        private void OnDeviceChange(object sender, DeviceChangeEventArgs<Device1, DeviceContext1> deviceStatusEventArgs)
        {
            if (Texture == null)
                return;

            // Relies on the manager still exposing the old device while the event runs; the new
            // one comes from the event arguments.
            var oldDevice = _renderDeviceManager.Device3D;
            var oldContext = _renderDeviceManager.Context3D ?? oldDevice.ImmediateContext;
            var newDevice = deviceStatusEventArgs.Device;

            var arraySize = Texture.Description.ArraySize;
            var mipSlices = Texture.Description.MipLevels;

            var description = Texture.Description;
            // Staging usage with CPU read access and no bind flags is what allows the subresources
            // to be mapped for reading.
            description.BindFlags = BindFlags.None;
            description.CpuAccessFlags = CpuAccessFlags.Write | CpuAccessFlags.Read;
            description.Usage = ResourceUsage.Staging;
            description.OptionFlags = ResourceOptionFlags.None;

            Texture2D stagingTexture = null;
            try
            {
                stagingTexture = new Texture2D(oldDevice, description);
                oldContext.CopyResource(Texture, stagingTexture);

                var data = new DataBox[arraySize * mipSlices];
                for (var arraySlice = 0; arraySlice < arraySize; arraySlice++)
                {
                    for (var mipSlice = 0; mipSlice < mipSlices; mipSlice++)
                    {
                        // Subresources are numbered slice-major: with 2 slices of 3 mips, slice 1
                        // mip 2 is index 5.
                        var resourceIndex = (arraySlice * mipSlices) + mipSlice;
                        data[resourceIndex] = oldContext.MapSubresource(stagingTexture, resourceIndex, MapMode.Read, MapFlags.None);
                    }
                }

                var newTexture = new Texture2D(newDevice, Texture.Description, data);

                // The old objects are disposed only after the new texture exists, so a failure
                // earlier in the try leaves the old texture and view in place.
                Texture.Dispose();
                ShaderResourceView.Dispose();

                Texture = newTexture;
                ShaderResourceView = new ShaderResourceView(newDevice, newTexture);
            }
            catch (Exception)
            {
                // ignored
            }
            finally
            {
                // Runs on success and failure alike, unmapping every subresource before the
                // staging texture is released.
                if (stagingTexture != null)
                {
                    for (var arraySlice = 0; arraySlice < arraySize; arraySlice++)
                    {
                        for (var mipSlice = 0; mipSlice < mipSlices; mipSlice++)
                        {
                            var resourceIndex = (arraySlice * mipSlices) + mipSlice;
                            oldContext.UnmapSubresource(stagingTexture, resourceIndex);
                        }
                    }

                    stagingTexture.Dispose();
                }
            }
        }

        /// <summary>
        /// Does not build anything. It picks up whatever texture, view and collision data the
        /// referenced package holds when this runs.
        /// </summary>
        private void OnDeviceChangeReferencedTexture(object sender, DeviceChangeEventArgs<Device1, DeviceContext1> deviceChangeEventArgs)
        {
            var resource = EngineManagers.Resources.GetResource(_referenceResourceHandleId);
            if (resource != null)
            {
                var referencedTexture2DResourcePackage = resource.Read<Texture2DResourcePackage>();
                if (referencedTexture2DResourcePackage != null)
                {
                    Texture = referencedTexture2DResourcePackage.Texture;
                    Description = referencedTexture2DResourcePackage.Description;
                    CollisionData = referencedTexture2DResourcePackage.CollisionData;
                    ShaderResourceView = referencedTexture2DResourcePackage.ShaderResourceView;
                }
            }
        }

        /// <summary>
        /// Reads the texture back to the CPU and rebuilds the collision bitmap from mip 0. If the
        /// readback fails, the old data is kept. If building the new data throws, CollisionData is
        /// left null.
        /// </summary>
        public void UpdateColisionData()
        {
            var im = ToImage();
            if (im == null)
                return;
            if (CollisionData != null)
            {
                // A package over another's sheet (an .autoatlas sprite) shares the sheet's data.
                if (_referenceResourceHandleId == Guid.Empty)
                    CollisionData.Dispose();
                CollisionData = null;
            }

            try
            {
                var pixels = im.GetPixelBuffer(0, 0, 0);
                CollisionData = new TextureCollisionData(Texture.Description.Width, Texture.Description.Height, pixels.GetPixels<byte>());
            }
            catch (Exception)
            {
                // ignored
            }
            finally
            {
                if (im != null)
                    im.Dispose();
            }
        }

        /// <summary>
        /// Returns a CPU image with the texture's size, format, mips and array slices, filled one
        /// subresource at a time through GetData. It returns null if any step throws.
        /// </summary>
        private Image ToImage()
        {
            // The DeviceContext1 queried here is released when the method returns.
            using var context = RenderDeviceManager.Device3D.ImmediateContext.QueryInterface<DeviceContext1>();

            try
            {
                var description = Texture.Description;
                description.BindFlags = BindFlags.None;
                description.CpuAccessFlags = CpuAccessFlags.Write | CpuAccessFlags.Read;
                description.Usage = ResourceUsage.Staging;
                description.OptionFlags = ResourceOptionFlags.None;
                var stagingTexture = new Texture2D(Texture.Device, description);

                var image = Image.New(new ImageDescription
                {
                    ArraySize = description.ArraySize,
                    Depth = 1,
                    Dimension = TextureDimension.Texture2D,
                    Format = description.Format,
                    Height = description.Height,
                    MipLevels = description.MipLevels,
                    Width = description.Width
                });
                
                try
                {
                    for (var arraySlice = 0; arraySlice < image.Description.ArraySize; ++arraySlice)
                    {
                        for (var mipSlice = 0; mipSlice < image.Description.MipLevels; ++mipSlice)
                        {
                            var pixelBuffer = image.PixelBuffer[arraySlice, mipSlice];
                            GetData(context, stagingTexture, image, new DataPointer(pixelBuffer.DataPointer, pixelBuffer.BufferStride), arraySlice, mipSlice);
                        }
                    }
                }
                catch (Exception)
                {
                    // A partly filled image is disposed rather than returned.
                    image.Dispose();
                    return null;
                }
                finally
                {
                    // The staging texture lives only for this readback and is released on both the
                    // success and the failure path.
                    stagingTexture.Dispose();
                }
                
                return image;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Copies one subresource of Texture into toData through the staging resource. ToImage
        /// passes a separate staging texture, so each call copies the whole texture into it again
        /// before mapping.
        /// </summary>
        unsafe void GetData(DeviceContext1 context, Resource stagingTexture, Image image, DataPointer toData, int arraySlice = 0, int mipSlice = 0)
        {
            var desc = image.GetMipMapDescription(mipSlice);

            int height = desc.HeightPacked;
            int depth = desc.Depth;
            int rowStride = desc.RowStride;
            int dataSize = desc.MipmapSize;

            int depthStride = desc.DepthStride;

            // A destination larger than the mip level's size is rejected; ToImage passes each
            // pixel buffer's own stride, which matches.
            if (!(toData.Size <= dataSize))
                throw new ArgumentException(string.Format("Size of toData ({0} bytes) is not compatible expected size ({1} bytes) : Width * Height * Depth * sizeof(PixelFormat) size in bytes", toData.Size, dataSize));

            if (Texture != stagingTexture)
                context.CopyResource(Texture, stagingTexture);

            // Same slice-major numbering as OnDeviceChange: slice 1, mip 2 with 4 mips gives index
            // 6.
            var subresourceIndex = arraySlice * Texture.Description.MipLevels + mipSlice;
            try
            {
                var dataBox = context.MapSubresource(stagingTexture, subresourceIndex, MapMode.Read, MapFlags.None);
                // For a 2D image the mapped SlicePitch stands in for the depth stride.
                var realDepthStride = image.Description.Depth == 1 ? dataBox.SlicePitch : depthStride;

                // Copy line by line if RowPitch or DepthStride doesn't match
                if (dataBox.RowPitch != rowStride || realDepthStride != depthStride)
                {
                    // Copies rowStride bytes per row but steps the source by RowPitch. If RowPitch
                    // were 512 and rowStride 400, each row copies 400 bytes and skips 112 of
                    // padding.
                    var source = (byte*)dataBox.DataPointer;
                    var destination = (byte*)toData.Pointer;
                    for (int z = 0; z < depth; ++z)
                    {
                        var rowSourcePtr = source;
                        for (int y = 0; y < height; ++y)
                        {
                            Utilities.CopyMemory(new IntPtr(destination), new IntPtr(rowSourcePtr), rowStride);
                            rowSourcePtr += dataBox.RowPitch;
                            destination += rowStride;
                        }
                        source += dataBox.SlicePitch;
                    }
                }
                else
                {
                    // With matching pitches the whole mip level is one contiguous block of
                    // dataSize bytes.
                    Utilities.CopyMemory(toData.Pointer, dataBox.DataPointer, dataSize);
                }
            }
            finally
            {
                // The unmap runs in a finally, so a failed copy still leaves the staging resource
                // unmapped.
                context.UnmapSubresource(stagingTexture, subresourceIndex);
            }
        }

        #endregion Texture2D Manipulation

        /// <summary>
        /// Both handlers are detached because either may have been attached; removing one that was
        /// never added does nothing.
        /// </summary>
        protected override void DisposeInternal()
        {
            if (_renderDeviceManager != null)
            {
                _renderDeviceManager.DeviceChange -= OnDeviceChange;
                _renderDeviceManager.DeviceChange -= OnDeviceChangeReferencedTexture;
            }
            _renderDeviceManager = null;
            // A package over another's sheet (an .autoatlas sprite) leaves the sheet's objects alone.
            if (_referenceResourceHandleId != Guid.Empty)
                (_Texture, _ShaderResourceView, CollisionData) = (null, null, null);
            // For a referencing package these fields were just set to null, so the calls below
            // release only objects this package owns.
            SafeDispose(ref _Texture);
            SafeDispose(ref _ShaderResourceView);

            if (CollisionData != null)
            {
                CollisionData.Dispose();
                CollisionData = null;
            }

            base.DisposeInternal();
        }
    }
}
