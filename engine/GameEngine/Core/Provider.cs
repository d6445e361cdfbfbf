using System;
using System.Collections.Generic;

namespace Torrarex.GameEngine.Core
{
    /// <summary>
    /// Creates objects by type with Activator; with cacheInstances each type has one shared instance.
    /// onCreate runs once per created object, onRelease when Clear drops it (after which it is disposed).
    /// </summary>
    public class Provider<T>
    {
        private readonly bool _cacheInstances;
        private readonly Action<T> _onCreate;
        private readonly Action<T> _onRelease;
        private readonly Dictionary<Type, T> _instances = new Dictionary<Type, T>();

        public Provider(bool cacheInstances, Action<T> onCreate, Action<T> onRelease = null)
        {
            _cacheInstances = cacheInstances;
            _onCreate = onCreate;
            _onRelease = onRelease;
        }

        public T GetObject(Type type)
        {
            lock (_instances)
            {
                if (_cacheInstances && _instances.TryGetValue(type, out var cached))
                {
                    return cached;
                }

                var obj = (T)Activator.CreateInstance(type);
                _onCreate?.Invoke(obj);
                if (_cacheInstances)
                {
                    _instances[type] = obj;
                }

                return obj;
            }
        }

        public void Clear()
        {
            T[] instances;
            lock (_instances)
            {
                instances = new T[_instances.Count];
                _instances.Values.CopyTo(instances, 0);
                _instances.Clear();
            }

            foreach (var obj in instances)
            {
                _onRelease?.Invoke(obj);
                (obj as IDisposable)?.Dispose();
            }
        }
    }
}
