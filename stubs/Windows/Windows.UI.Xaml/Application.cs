// Stand-in for the Windows Runtime (not the real one): the app object with its lifecycle events.
using System;
using Windows.ApplicationModel;

namespace Windows.UI.Xaml
{
    public delegate void SuspendingEventHandler(object sender, SuspendingEventArgs e);

    public class Application
    {
        internal Application()
        {
        }

        public static Application Current { get; } = new Application();

        public event SuspendingEventHandler Suspending;
        public event EventHandler<object> Resuming;

        // Stand-in members for the host's part (what the OS does).
        // Suspend raises Suspending and waits (up to 10 s) until every deferral taken is completed; false on timeout.
        public bool Suspend()
        {
            var operation = new SuspendingOperation();
            Suspending?.Invoke(this, new SuspendingEventArgs(operation));
            return operation.WaitForDeferrals(TimeSpan.FromSeconds(10));
        }

        public void Resume()
        {
            Resuming?.Invoke(this, null);
        }
    }
}
