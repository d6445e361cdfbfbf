/*
 * Detaches the game's suspend and resume handlers from the application, and then lets the base
 * class remove its own listeners.
 */
using System;
using Windows.ApplicationModel;
using Windows.UI.Xaml;

namespace Torrarex.SharpDXEngine.Core
{
    public partial class SwapChainPanelGame
    {
        protected override void RemoveListeners()
        {
            Application.Current.Suspending -= new SuspendingEventHandler(this.HandleSuspending);
            Application.Current.Resuming -= new EventHandler<Object>(this.HandleResuming);

            base.RemoveListeners();
        }
    }
}
