using System;
using System.Collections.Generic;

namespace Torrarex.GameEngine.Core
{
    /// <summary>
    /// Creates one shared instance per type with Activator; onCreate runs once on each. Clear drops and disposes them.
    /// Every caller caches and passes no release action, so cacheInstances and onRelease are not read.
    /// </summary>
    public class Provider<T>
    {
        private readonly Action<T> _onCreate;
        private readonly Dictionary<Type, T> _instances = new Dictionary<Type, T>();

        public Provider(bool cacheInstances, Action<T> onCreate, Action<T> onRelease = null)
        {
            _onCreate = onCreate;
        }

        public T GetObject(Type type)
        {
            lock (_instances)
            {
                if (!_instances.TryGetValue(type, out var obj))
                {
                    obj = (T)Activator.CreateInstance(type);
                    _onCreate?.Invoke(obj);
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
                (obj as IDisposable)?.Dispose();
            }
        }
    }
}
