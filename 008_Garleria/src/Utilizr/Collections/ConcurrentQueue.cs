using System.Collections.Generic;

namespace Utilizr.Collections
{
    /// <summary>
    /// A lock-based queue in this namespace, distinct from
    /// System.Collections.Concurrent.ConcurrentQueue.
    /// </summary>
    public class ConcurrentQueue<T>
    {
        private readonly Queue<T> _queue = new Queue<T>();

        /// <summary>
        /// The whole batch goes in under one lock, so TryDequeue sees all of it or none.
        /// </summary>
        public void Enqueue(IEnumerable<T> items)
        {
            lock (_queue)
            {
                foreach (var item in items)
                    _queue.Enqueue(item);
            }
        }

        public bool TryDequeue(out T item)
        {
            lock (_queue)
            {
                if (_queue.Count == 0)
                {
                    item = default(T);
                    return false;
                }
                item = _queue.Dequeue();
                return true;
            }
        }

        public void Clear()
        {
            lock (_queue)
            {
                _queue.Clear();
            }
        }
    }
}
