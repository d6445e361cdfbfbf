/*
 * Tracks owned disposables and releases them once, last registered first, when the component is
 * disposed. The finalizing subclass calls Dispose(false), which marks the object disposed without
 * touching managed objects.
 */
using System;
using System.Collections.Generic;

namespace Torrarex.Win10.Core.Utils
{
    /// <summary>
    /// Base for objects that own disposables: ToDispose tracks them, Dispose releases them in reverse order.
    /// </summary>
    public abstract class DisposableComponent : IDisposable
    {
        private readonly List<IDisposable> _toDispose = new List<IDisposable>();
        private bool _disposed;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected void Dispose(bool disposing)
        {
            // Repeated calls return here, so tracked objects are disposed at most once.
            if (_disposed)
            {
                return;
            }

            _disposed = true;
            if (disposing)
            {
                DisposeManagedResources();
            }
        }

        protected virtual void DisposeManagedResources()
        {
            DisposeInternal();
        }

        protected virtual void DisposeInternal()
        {
            IDisposable[] tracked;
            lock (_toDispose)
            {
                tracked = _toDispose.ToArray();
                _toDispose.Clear();
            }

            // Reverse order: with A tracked before B, B is disposed first, so an object built on
            // an earlier one goes before it.
            for (var i = tracked.Length - 1; i >= 0; i--)
            {
                tracked[i].Dispose();
            }
        }

        protected T ToDispose<T>(T obj)
        {
            // Objects that are not IDisposable are not tracked; obj is returned either way, so the
            // call can wrap an assignment.
            if (obj is IDisposable disposable)
            {
                lock (_toDispose)
                {
                    _toDispose.Add(disposable);
                }
            }

            return obj;
        }

        protected void SafeDispose<T>(ref T obj) where T : class
        {
            if (obj is IDisposable disposable)
            {
                lock (_toDispose)
                {
                    // The object is removed from tracking before it is disposed, so
                    // DisposeInternal will not dispose it a second time; the caller's reference is
                    // then set to null.
                    _toDispose.Remove(disposable);
                }

                disposable.Dispose();
            }

            obj = null;
        }
    }

    /// <summary>
    /// A DisposableComponent with a finalizer for objects that may be dropped without Dispose.
    /// </summary>
    public abstract class FinalizerDisposableComponent : DisposableComponent
    {
        ~FinalizerDisposableComponent()
        {
            Dispose(false);
        }
    }
}
