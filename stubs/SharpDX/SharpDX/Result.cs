// Stand-in for SharpDX 4 (not the real library): HRESULT values, their descriptors and SharpDXException,
// all managed (the real SharpDXException(Result) asks kernel32 for the message).
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace SharpDX
{
    public struct Result : IEquatable<Result>
    {
        public static readonly Result Ok = new Result(0);
        public static readonly Result False = new Result(1);

        private readonly int _code;

        public Result(int code)
        {
            _code = code;
        }

        public Result(uint code)
        {
            _code = unchecked((int)code);
        }

        public int Code => _code;

        public bool Success => _code >= 0;

        public bool Failure => _code < 0;

        public void CheckError()
        {
            if (_code < 0) throw new SharpDXException(this);
        }

        public static implicit operator int(Result result) => result._code;

        public static implicit operator Result(int result) => new Result(result);

        public static bool operator ==(Result left, Result right) => left._code == right._code;

        public static bool operator !=(Result left, Result right) => left._code != right._code;

        public bool Equals(Result other) => _code == other._code;

        public override bool Equals(object obj) => obj is Result other && Equals(other);

        public override int GetHashCode() => _code;

        public override string ToString() => $"HRESULT = 0x{_code:X8}";
    }

    public sealed class ResultDescriptor
    {
        private static readonly Dictionary<int, ResultDescriptor> Known = new Dictionary<int, ResultDescriptor>();

        public ResultDescriptor(Result code, string module, string nativeApiCode, string apiCode, string description = null)
        {
            Result = code;
            Module = module;
            NativeApiCode = nativeApiCode;
            ApiCode = apiCode;
            Description = description;
            lock (Known)
            {
                Known.TryAdd(code.Code, this);
            }
        }

        public Result Result { get; }

        public int Code => Result.Code;

        public string Module { get; }

        public string NativeApiCode { get; }

        public string ApiCode { get; }

        public string Description { get; }

        /// <summary>The descriptor registered for this code, or an "Unknown" one.</summary>
        public static ResultDescriptor Find(Result result)
        {
            RuntimeHelpers.RunClassConstructor(typeof(DXGI.ResultCode).TypeHandle);
            lock (Known)
            {
                if (Known.TryGetValue(result.Code, out var found)) return found;
            }
            return new ResultDescriptor(result, "General", "Unknown", "Unknown", "Unknown error");
        }

        public static implicit operator Result(ResultDescriptor result) => result.Result;

        public static bool operator ==(ResultDescriptor left, Result right) => !ReferenceEquals(left, null) && left.Result.Code == right.Code;

        public static bool operator !=(ResultDescriptor left, Result right) => !(left == right);

        public override bool Equals(object obj) => obj is ResultDescriptor other ? other.Result == Result : obj is Result r && r == Result;

        public override int GetHashCode() => Result.Code;

        public override string ToString() => $"HRESULT: [0x{Result.Code:X}], Module: [{Module}], ApiCode: [{NativeApiCode}/{ApiCode}], Message: {Description}";
    }

    public class SharpDXException : Exception
    {
        public SharpDXException() : this(ResultDescriptor.Find(unchecked((int)0x80004005)))
        {
        }

        public SharpDXException(string message) : base(message)
        {
            Descriptor = ResultDescriptor.Find(unchecked((int)0x80004005));
        }

        public SharpDXException(Result result) : this(ResultDescriptor.Find(result))
        {
        }

        public SharpDXException(ResultDescriptor descriptor) : base(descriptor.ToString())
        {
            Descriptor = descriptor;
            HResult = descriptor.Result.Code;
        }

        public ResultDescriptor Descriptor { get; }

        public ResultDescriptor ResultCode => Descriptor;
    }
}
