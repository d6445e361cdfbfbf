// Stand-in for SharpDX 4 (not the real library): SharpDX.DXGI enums (real numeric values), format sizes and result codes.
using System;

namespace SharpDX.DXGI
{
    public enum Format
    {
        Unknown = 0,
        R32G32B32A32_Float = 2,
        R32G32B32_Float = 6,
        R16G16B16A16_Float = 10,
        R32G32_Float = 16,
        R8G8B8A8_UNorm = 28,
        R8G8B8A8_UNorm_SRgb = 29,
        R8G8B8A8_UInt = 30,
        D32_Float = 40,
        R32_Float = 41,
        R32_UInt = 42,
        D24_UNorm_S8_UInt = 45,
        R8G8_UNorm = 49,
        R16_UInt = 57,
        D16_UNorm = 55,
        R8_UNorm = 61,
        A8_UNorm = 65,
        B5G6R5_UNorm = 85,
        B8G8R8A8_UNorm = 87,
        B8G8R8X8_UNorm = 88,
        B8G8R8A8_UNorm_SRgb = 91
    }

    public static class FormatHelper
    {
        /// <summary>Bytes per pixel (per element) of a format; 0 when the stand-in does not know it.</summary>
        public static int SizeOfInBytes(Format format)
        {
            switch (format)
            {
                case Format.R32G32B32A32_Float: return 16;
                case Format.R32G32B32_Float: return 12;
                case Format.R16G16B16A16_Float:
                case Format.R32G32_Float: return 8;
                case Format.R8G8B8A8_UNorm:
                case Format.R8G8B8A8_UNorm_SRgb:
                case Format.R8G8B8A8_UInt:
                case Format.D32_Float:
                case Format.R32_Float:
                case Format.R32_UInt:
                case Format.D24_UNorm_S8_UInt:
                case Format.B8G8R8A8_UNorm:
                case Format.B8G8R8X8_UNorm:
                case Format.B8G8R8A8_UNorm_SRgb: return 4;
                case Format.R8G8_UNorm:
                case Format.R16_UInt:
                case Format.D16_UNorm:
                case Format.B5G6R5_UNorm: return 2;
                case Format.R8_UNorm:
                case Format.A8_UNorm: return 1;
                default: return 0;
            }
        }
    }

    [Flags]
    public enum MapFlags
    {
        Read = 1,
        Write = 2,
        Discard = 4
    }

    [Flags]
    public enum PresentFlags
    {
        None = 0,
        DoNotSequence = 2,
        Test = 1
    }

    public enum Scaling
    {
        Stretch = 0,
        None = 1,
        AspectRatioStretch = 2
    }

    [Flags]
    public enum SwapChainFlags
    {
        None = 0
    }

    public enum SwapEffect
    {
        Discard = 0,
        Sequential = 1,
        FlipSequential = 3,
        FlipDiscard = 4
    }

    [Flags]
    public enum Usage
    {
        ShaderInput = 0x10,
        RenderTargetOutput = 0x20,
        BackBuffer = 0x40
    }

    public sealed class ResultCode
    {
        public static readonly ResultDescriptor InvalidCall = new ResultDescriptor(unchecked((int)0x887A0001), "SharpDX.DXGI", "DXGI_ERROR_INVALID_CALL", "InvalidCall", "The application made a call that is invalid.");
        public static readonly ResultDescriptor NotFound = new ResultDescriptor(unchecked((int)0x887A0002), "SharpDX.DXGI", "DXGI_ERROR_NOT_FOUND", "NotFound", "The object was not found.");
        public static readonly ResultDescriptor DeviceRemoved = new ResultDescriptor(unchecked((int)0x887A0005), "SharpDX.DXGI", "DXGI_ERROR_DEVICE_REMOVED", "DeviceRemoved", "The GPU device instance has been suspended.");
        public static readonly ResultDescriptor DeviceHung = new ResultDescriptor(unchecked((int)0x887A0006), "SharpDX.DXGI", "DXGI_ERROR_DEVICE_HUNG", "DeviceHung", "The GPU will not respond to more commands.");
        public static readonly ResultDescriptor DeviceReset = new ResultDescriptor(unchecked((int)0x887A0007), "SharpDX.DXGI", "DXGI_ERROR_DEVICE_RESET", "DeviceReset", "The GPU will not respond to more commands because of an invalid command.");
        public static readonly ResultDescriptor DriverInternalError = new ResultDescriptor(unchecked((int)0x887A0020), "SharpDX.DXGI", "DXGI_ERROR_DRIVER_INTERNAL_ERROR", "DriverInternalError", "The driver encountered a problem and was put into the device removed state.");
    }
}
