/*
 * Keeps a stack of released objects and hands them out before creating new ones; both Get and Free
 * lock the stack, so threads can share one pool.
 */
using System.Collections.Generic;

namespace Torrarex.Win10.Core.Utils
{
    public interface IPoolable
    {
        void ResetForPool();
    }

    /// <summary>
    /// Reuses freed instances instead of allocating new ones.
    /// </summary>
    public class MemoryPool<T> where T : IPoolable, new()
    {
        private readonly Stack<T> _free = new Stack<T>();

        public T Get()
        {
            lock (_free)
            {
                return _free.Count > 0 ? _free.Pop() : new T();
            }
        }

        public void Free(T obj)
        {
            // The reset runs before the push, so no other caller can pop the object until it is
            // cleared.
            obj.ResetForPool();
            lock (_free)
            {
                _free.Push(obj);
            }
        }
    }
}
