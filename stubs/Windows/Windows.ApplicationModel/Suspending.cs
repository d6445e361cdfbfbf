// Stand-in for the Windows Runtime (not the real one): suspension arguments and deferrals.
using System;
using System.Threading;

namespace Windows.ApplicationModel
{
    public sealed class SuspendingEventArgs
    {
        internal SuspendingEventArgs(SuspendingOperation operation)
        {
            SuspendingOperation = operation;
        }

        public SuspendingOperation SuspendingOperation { get; }
    }

    /// <summary>
    /// Unlike the Windows Runtime class, this stub has no Deadline; it only counts the deferrals
    /// taken and not yet completed.
    /// </summary>
    public sealed class SuspendingOperation
    {
        private int _pending;

        internal SuspendingOperation()
        {
        }

        public SuspendingDeferral GetDeferral()
        {
            Interlocked.Increment(ref _pending);
            return new SuspendingDeferral(this);
        }

        internal void Release()
        {
            Interlocked.Decrement(ref _pending);
        }

        // True when every deferral taken has been completed within the timeout.
        internal bool WaitForDeferrals(TimeSpan timeout) => SpinWait.SpinUntil(() => Volatile.Read(ref _pending) == 0, timeout);
    }

    public sealed class SuspendingDeferral
    {
        private readonly SuspendingOperation _operation;

        internal SuspendingDeferral(SuspendingOperation operation)
        {
            _operation = operation;
        }

        public void Complete()
        {
            _operation.Release();
        }
    }
}
