// Stand-in for SharpDX 4 (not the real library): SharpDX.DXGI enums (real numeric values), format sizes and result codes.
using System;

namespace SharpDX.DXGI
{
    public enum Format
    {
        R32G32B32A32_Float = 2,
        R32G32B32_Float = 6,
        R32G32_Float = 16,
        R8G8B8A8_UNorm = 28,
        R32_Float = 41,
        D24_UNorm_S8_UInt = 45,
        R16_UInt = 57,
        B8G8R8A8_UNorm = 87
    }

    internal static class FormatHelper
    {
        /// <summary>Bytes per pixel (per element) of a format.</summary>
        public static int SizeOfInBytes(Format format)
        {
            switch (format)
            {
                case Format.R32G32B32A32_Float: return 16;
                case Format.R32G32B32_Float: return 12;
                case Format.R32G32_Float: return 8;
                case Format.R16_UInt: return 2;
                // Any format without its own case gives 4 here, even a value of another size cast
                // to Format, while SharpDX looks up each format's own size.
                default: return 4;
            }
        }
    }

    [Flags]
    public enum MapFlags
    {
        Read = 1
    }

    [Flags]
    public enum PresentFlags
    {
        None = 0
    }

    public enum Scaling
    {
        Stretch = 0
    }

    [Flags]
    public enum SwapChainFlags
    {
        None = 0
    }

    public enum SwapEffect
    {
        FlipSequential = 3
    }

    [Flags]
    public enum Usage
    {
        RenderTargetOutput = 0x20
    }

    public sealed class ResultCode
    {
        public static readonly ResultDescriptor InvalidCall = new ResultDescriptor(unchecked((int)0x887A0001), "InvalidCall", "The application made a call that is invalid.");
        public static readonly ResultDescriptor DeviceRemoved = new ResultDescriptor(unchecked((int)0x887A0005), "DeviceRemoved", "The GPU device instance has been suspended.");
        public static readonly ResultDescriptor DeviceHung = new ResultDescriptor(unchecked((int)0x887A0006), "DeviceHung", "The GPU will not respond to more commands.");
        public static readonly ResultDescriptor DeviceReset = new ResultDescriptor(unchecked((int)0x887A0007), "DeviceReset", "The GPU will not respond to more commands because of an invalid command.");
        public static readonly ResultDescriptor DriverInternalError = new ResultDescriptor(unchecked((int)0x887A0020), "DriverInternalError", "The driver encountered a problem and was put into the device removed state.");
    }
}
