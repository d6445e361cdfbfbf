using System;
using Torrarex.GameEngine.Rendering;
using Torrarex.Win10.Core.Utils;
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using SharpDX.DirectWrite;
using Device = SharpDX.Direct3D11.Device;
using DxgiDevice = SharpDX.DXGI.Device;
using DxgiResultCode = SharpDX.DXGI.ResultCode;
using Feature = SharpDX.Direct3D.FeatureLevel;
using D2D = SharpDX.Direct2D1;

namespace Torrarex.SharpDXEngine.Rendering.Core
{
   /// <summary>
   /// Owns the Direct3D 11.1 device and context, the Direct2D device and context built on top of
   /// them, and the two factories. Calling Initialize again rebuilds everything and hands the new
   /// device to listeners before the old one is released.
   /// </summary>
   public class RenderDeviceManager : FinalizerDisposableComponent, IRenderDeviceManager
   {
      #region Direct3D specific members
      /// <summary>
      /// The Direct3D device.
      /// </summary>
      protected Device1 _Device3D;

      /// <summary>
      /// The Direct3D device context.
      /// </summary>
      protected DeviceContext1 _Context3D;
      #endregion

      #region Direct2D specific members
      /// <summary>
      /// The Direct2D device.
      /// </summary>
      protected D2D.Device _Device2D;

      /// <summary>
      /// The Direct2D device context.
      /// </summary>
      protected D2D.DeviceContext _Context2D;

      /// <summary>
      /// The Direct2D factory.
      /// </summary>
      protected D2D.Factory1 _FactoryDirect2D;

      /// <summary>
      /// The DirectWrite factory.
      /// </summary>
      protected SharpDX.DirectWrite.Factory _FactoryDirectWrite;
      #endregion

      /// <summary>
      /// Is called when the manager is initialized. Reinitialization will call it again.
      /// </summary>
      public event EventHandler<EventArgs> Initialized;

      /// <summary>
      /// Informs the device status is not valid.
      /// </summary>
      public event EventHandler<DeviceStatusEventArgs> DeviceLost;

      /// <summary>
      /// Requests restoration of the device.
      /// </summary>
      public event EventHandler<DeviceStatusEventArgs> DeviceReset;

      /// <summary>
      /// Occurs after the device was restored.
      /// </summary>
      public event EventHandler<DeviceStatusEventArgs> DeviceRestored;

      /// <summary>
      /// Hands on a new device, before the old one is released.
      /// </summary>
      public event EventHandler<DeviceChangeEventArgs<Device1, DeviceContext1>> DeviceChange;

      #region Properties
      /// <summary>
      /// Gets a value indicating whether device restoration is needed.
      /// </summary>
      public bool IsRestoreDeviceNeeded { get; private set; }

      /// <summary>
      /// Gets the Direct3D device.
      /// </summary>
      public Device1 Device3D => _Device3D;

      /// <summary>
      /// Gets the Direct3D device context.
      /// </summary>
      public DeviceContext1 Context3D => _Context3D;

      /// <summary>
      /// Gets the device status.
      /// </summary>
      public Direct3DDeviceStatus DeviceStatus
      {
         get
         {
            // Maps the device-removed reason to Direct3DDeviceStatus. The specific DXGI codes are
            // checked first.
            var result = Device3D.DeviceRemovedReason;
            if (result == DxgiResultCode.DeviceRemoved)
            {
               return Direct3DDeviceStatus.DEVICE_REMOVED;
            }
            if (result == DxgiResultCode.DeviceReset)
            {
               return Direct3DDeviceStatus.DEVICE_RESET;
            }
            if (result == DxgiResultCode.DeviceHung)
            {
               return Direct3DDeviceStatus.DEVICE_HUNG;
            }
            if (result == DxgiResultCode.DriverInternalError)
            {
               return Direct3DDeviceStatus.DRIVER_INTERNAL_ERROR;
            }
            if (result == DxgiResultCode.InvalidCall)
            {
               return Direct3DDeviceStatus.INVALID_CALL;
            }
            // Any other failing code (negative result) is treated as a reset, so it asks for
            // restoration rather than reporting a lost device.
            if (result.Code < 0)
            {
               return Direct3DDeviceStatus.DEVICE_RESET;
            }
            return Direct3DDeviceStatus.OK;
         }
      }

      /// <summary>
      /// Gets the feature level.
      /// </summary>
      public Feature FeatureLevel3D { get; protected set; }

      /// <summary>
      /// Gets the Direct2D device.
      /// </summary>
      public D2D.Device Device2D => _Device2D;

      /// <summary>
      /// Gets the Direct2D device context.
      /// </summary>
      public D2D.DeviceContext Context2D => _Context2D;

      /// <summary>
      /// Gets the Direct2D factory.
      /// </summary>
      public D2D.Factory1 FactoryDirect2D => _FactoryDirect2D;

      /// <summary>
      /// Gets the DirectWrite factory.
      /// </summary>
      public SharpDX.DirectWrite.Factory FactoryDirectWrite => _FactoryDirectWrite;
      #endregion

      /// <summary>
      /// Initialize of the device manager.
      /// Creates the device independent resources and initializes the device.
      /// </summary>
      public virtual void Initialize()
      {
         // Factories come first because CreateDeviceResources builds the Direct2D device from
         // FactoryDirect2D.
         CreateDeviceIndependentResources();
         CreateDeviceResources();

         // Raised on every Initialize, including reinitialization, after both resource sets exist.
         Initialized.SafeInvoke(this);
      }

      /// <summary>
      /// Create the device independent resources.
      /// </summary>
      protected virtual void CreateDeviceIndependentResources()
      {
         // Dispose resources.
         SafeDispose(ref _FactoryDirect2D);
         // The previous factories are released before new ones are made, so calling this again
         // replaces them instead of leaking them.
         SafeDispose(ref _FactoryDirectWrite);

         // Create the resource.
         _FactoryDirect2D = ToDispose(new D2D.Factory1(D2D.FactoryType.SingleThreaded, D2D.DebugLevel.None));
         _FactoryDirectWrite = ToDispose(new SharpDX.DirectWrite.Factory(SharpDX.DirectWrite.FactoryType.Shared));
      }

      /// <summary>
      /// Create the device dependent resources.
      /// </summary>
      protected virtual void CreateDeviceResources()
      {
         // We will need to dispose in case of reconstruction.
         SafeDispose(ref _Device2D);
         // The Direct2D objects wrap the current Direct3D device, so they go before that device is
         // replaced.
         SafeDispose(ref _Context2D);

         // BGRA support is required for Direct2D to draw on surfaces of this device.
         var flags = DeviceCreationFlags.BgraSupport;

         // Create the Direct3D device.
         Device1 newDevice;
         using (var device = new Device(DriverType.Hardware, flags))
         {
            // The base device is released when the using block ends. The Device1 interface holds
            // its own reference, so newDevice stays valid.
            newDevice = device.QueryInterface<Device1>();
         }
         var newContext = newDevice.ImmediateContext.QueryInterface<DeviceContext1>();
         // Only on a rebuild: listeners get the new device while the old one is still alive and
         // can move resources across. The first Initialize raises no DeviceChange.
         if (_Device3D != null)
            DeviceStatusChange(newDevice, newContext);
         SafeDispose(ref _Context3D);
         SafeDispose(ref _Device3D);
         _Device3D = ToDispose(newDevice);
         _Context3D = ToDispose(newContext);
         // Read after the swap, so it always describes the current device.
         FeatureLevel3D = Device3D.FeatureLevel;

         // Create the Direct2D device.
         using (var dev = Device3D.QueryInterface<DxgiDevice>())
         {
            _Device2D = ToDispose(new D2D.Device(FactoryDirect2D, dev));
         }
         _Context2D = ToDispose(new D2D.DeviceContext(Device2D, D2D.DeviceContextOptions.None));
         // At 96 DPI one Direct2D unit equals one pixel.
         _Context2D.DotsPerInch = new Size2F(96, 96);
      }

      /// <summary>
      /// Use to inform the manager that the device has a problem.
      /// </summary>
      /// <param name="status">Status definition.</param>
      /// <param name="deep">Should internals resources free aswell</param>
      public void DeviceStatusInvalid(Direct3DDeviceStatus status, bool deep = true)
      {
         // Set for every status, including ones the switch ignores. Draw skips frames until
         // DeviceStatusRestored clears it.
         IsRestoreDeviceNeeded = true;
         switch (status)
         {
            // Unlisted statuses only set the flag and raise no event.
            default:
               return;

            case Direct3DDeviceStatus.DEVICE_RESET:
            case Direct3DDeviceStatus.DXGI_ERROR:
               {
                  // With deep false only the flag is set, and no listener is asked to reset.
                  if (deep)
                  {
                     DeviceReset.SafeInvoke(this, new DeviceStatusEventArgs(status));
                  }
                  break;
               }

            case Direct3DDeviceStatus.DEVICE_REMOVED:
            case Direct3DDeviceStatus.DEVICE_HUNG:
            case Direct3DDeviceStatus.DRIVER_INTERNAL_ERROR:
            case Direct3DDeviceStatus.INVALID_CALL:
               {
                  // Removed, hung, driver-error and invalid-call statuses are reported as lost
                  // rather than reset.
                  if (deep)
                  {
                     DeviceLost.SafeInvoke(this, new DeviceStatusEventArgs(status));
                  }
                  break;
               }
         }
      }

      /// <summary>
      /// Use to change the device.
      /// </summary>
      /// <param name="newDevice">New device to replace the current one.</param>
      /// <param name="newContext">New device context to replace the current one.</param>
      public void DeviceStatusChange(Device1 newDevice, DeviceContext1 newContext)
      {
         // Set before the event, so Draw already skips frames while handlers swap resources.
         IsRestoreDeviceNeeded = true;
         DeviceChange.SafeInvoke(this, new DeviceChangeEventArgs<Device1, DeviceContext1>(newDevice, newContext));
      }

      /// <summary>
      /// Use to inform the manager that the device has been restored.
      /// </summary>
      public void DeviceStatusRestored()
      {
         // The event is raised before the flag is cleared, so handlers still see restoration
         // pending and no frame is drawn mid-restore.
         DeviceRestored.SafeInvoke(this, new DeviceStatusEventArgs(Direct3DDeviceStatus.OK));
         IsRestoreDeviceNeeded = false;
      }
   }
}
