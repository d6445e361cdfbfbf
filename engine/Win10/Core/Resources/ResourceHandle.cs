/*
 * Holds one resource's loaded object and loading state, and queues callbacks until the object
 * arrives. Complete stores the object and flips IsLoaded to true, which raises Loaded and drains
 * the queue. Release flips it back and clears the object, after which WhenLoaded queues again
 * until the next Complete.
 */
using System;
using System.Collections.Generic;
using Torrarex.Win10.Core.Utils;

namespace Torrarex.Win10.Core.Resources
{
    /// <summary>
    /// A registered resource: its loaded object, its loader type and its loading state.
    /// </summary>
    public class ResourceHandle
    {
        private readonly List<Action> _whenLoaded = new List<Action>();
        private bool _isLoaded;
        private object _resource;

        internal ResourceHandle(Type loaderType, ResourceLoader loader)
        {
            Id = Guid.NewGuid();
            ResourceLoader = loaderType;
            Loader = loader;
        }

        public event EventHandler<EventArgs> Loaded;

        public Guid Id { get; }

        /// <summary>
        /// The type of the loader that owns the resource.
        /// </summary>
        public Type ResourceLoader { get; }

        internal ResourceLoader Loader { get; }

        /// <summary>
        /// Setting it to true raises Loaded and runs the callbacks waiting for the resource.
        /// </summary>
        public bool IsLoaded
        {
            get { return _isLoaded; }
            set
            {
                Action[] waiting;
                lock (_whenLoaded)
                {
                    // Only a change of state goes on, so Loaded fires once per load, not once per
                    // set.
                    if (_isLoaded == value)
                    {
                        return;
                    }

                    _isLoaded = value;
                    if (!value)
                    {
                        return;
                    }

                    // The queue is copied and emptied under the lock and the callbacks run after
                    // it is released, so each callback runs once and other threads calling
                    // WhenLoaded are not held while callbacks run.
                    waiting = _whenLoaded.ToArray();
                    _whenLoaded.Clear();
                }

                Loaded.SafeInvoke(this);
                foreach (var action in waiting)
                {
                    action();
                }
            }
        }

        public T Read<T>() where T : class
        {
            // Null while unloaded, and also when the object is not a T.
            return _isLoaded ? _resource as T : null;
        }

        internal object Resource => _resource;

        internal void Complete(object resource)
        {
            _resource = resource;
            IsLoaded = true;
        }

        internal void Release()
        {
            IsLoaded = false;
            _resource = null;
        }

        internal void WhenLoaded(Action action)
        {
            lock (_whenLoaded)
            {
                // Checked under the same lock as the setter, so an action either joins the queue
                // before it is drained or runs here at once on the calling thread.
                if (!_isLoaded)
                {
                    _whenLoaded.Add(action);
                    return;
                }
            }

            action();
        }
    }
}
