// Stand-in for SharpDX 4 (not the real library): HRESULT values, their descriptors and SharpDXException,
// all managed (the real SharpDXException(Result) asks kernel32 for the message).
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace SharpDX
{
    public struct Result
    {
        public static readonly Result Ok = new Result(0);

        private readonly int _code;

        public Result(int code)
        {
            _code = code;
        }

        public int Code => _code;

        public bool Failure => _code < 0;

        public static implicit operator Result(int result) => new Result(result);

        public static bool operator ==(Result left, Result right) => left._code == right._code;

        public static bool operator !=(Result left, Result right) => left._code != right._code;

        public override bool Equals(object obj) => obj is Result other && other._code == _code;

        public override int GetHashCode() => _code;
    }

    public sealed class ResultDescriptor
    {
        private static readonly Dictionary<int, ResultDescriptor> Known = new Dictionary<int, ResultDescriptor>();
        private readonly string _apiCode;
        private readonly string _description;

        public ResultDescriptor(Result code, string apiCode, string description)
        {
            Result = code;
            _apiCode = apiCode;
            _description = description;
            lock (Known)
            {
                Known.TryAdd(code.Code, this);
            }
        }

        public Result Result { get; }

        /// <summary>The descriptor registered for this code, or an "Unknown" one.</summary>
        internal static ResultDescriptor Find(Result result)
        {
            RuntimeHelpers.RunClassConstructor(typeof(DXGI.ResultCode).TypeHandle);
            lock (Known)
            {
                if (Known.TryGetValue(result.Code, out var found)) return found;
            }
            // An unregistered code gets the fixed text "Unknown error" here; SharpDX would ask the
            // system for the message text.
            return new ResultDescriptor(result, "Unknown", "Unknown error");
        }

        public static implicit operator Result(ResultDescriptor result) => result.Result;

        public static bool operator ==(ResultDescriptor left, Result right) => !ReferenceEquals(left, null) && left.Result.Code == right.Code;

        public static bool operator !=(ResultDescriptor left, Result right) => !(left == right);

        public override bool Equals(object obj) => obj is ResultDescriptor other && other.Result == Result;

        public override int GetHashCode() => Result.Code;

        /// <summary>
        /// SharpDX also names the module between the code and the ApiCode; this string has no
        /// module part.
        /// </summary>
        public override string ToString() => $"HRESULT: [0x{Result.Code:X}], ApiCode: [{_apiCode}], Message: {_description}";
    }

    public class SharpDXException : Exception
    {
        public SharpDXException(Result result) : this(ResultDescriptor.Find(result))
        {
        }

        public SharpDXException(ResultDescriptor descriptor) : base(descriptor.ToString())
        {
            ResultCode = descriptor;
            HResult = descriptor.Result.Code;
        }

        public ResultDescriptor ResultCode { get; }
    }
}
