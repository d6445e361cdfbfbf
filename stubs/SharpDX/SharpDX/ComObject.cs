// Stand-in for SharpDX 4 (not the real library): the COM object base. There is no COM here, so
// "identity" is a table of views shared by every object reached from one another through
// QueryInterface<T> or ComObject.As<T>: each view is a managed object of the asked type whose
// Root is the first object of that identity.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace SharpDX
{
    public abstract class DisposeBase : IDisposable
    {
        public bool IsDisposed { get; private set; }

        public void Dispose()
        {
            if (IsDisposed) return;
            Dispose(true);
            IsDisposed = true;
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }

    public class ComObject : DisposeBase
    {
        private static readonly ConditionalWeakTable<object, ComObject> Foreign = new ConditionalWeakTable<object, ComObject>();
        private Dictionary<Type, ComObject> _views;

        public ComObject()
        {
            _views = new Dictionary<Type, ComObject> { [GetType()] = this };
            Root = this;
        }

        /// <summary>Wraps a foreign (WinRT) object, such as a CoreWindow.</summary>
        public ComObject(object iunknown) : this()
        {
            Wrapped = iunknown;
        }

        /// <summary>The first object of this identity; views read their state from it.</summary>
        internal ComObject Root { get; private set; }

        /// <summary>The foreign object this identity wraps, if any.</summary>
        internal object Wrapped { get; private set; }

        public T QueryInterface<T>() where T : ComObject
        {
            lock (_views)
            {
                if (_views.TryGetValue(typeof(T), out var found)) return (T)found;
                foreach (var view in _views.Values)
                {
                    if (view is T t) return t;
                }
                var created = (T)Activator.CreateInstance(typeof(T), true);
                created.Join(this);
                return created;
            }
        }

        /// <summary>Returns the view T of a foreign object (or of a ComObject); the same foreign object gives the same identity.</summary>
        public static T As<T>(object comObject) where T : ComObject
        {
            if (comObject == null) return null;
            if (comObject is ComObject com) return com.QueryInterface<T>();
            var root = Foreign.GetValue(comObject, o => new ComObject(o));
            return root.QueryInterface<T>();
        }

        private void Join(ComObject other)
        {
            _views = other._views;
            _views[GetType()] = this;
            Root = other.Root;
            Wrapped = other.Wrapped;
        }
    }
}
