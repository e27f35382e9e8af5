using System.Collections.Generic;
using System.Threading;

namespace Utilizr.Collections
{
    public class BlockingQueue<T>
    {
        private readonly Queue<T> _queue = new Queue<T>();

        public void Enqueue(T item)
        {
            lock (_queue)
            {
                _queue.Enqueue(item);
                Monitor.Pulse(_queue);
            }
        }

        /// <summary>
        /// The loop rechecks after waking because another consumer may have taken the item first.
        /// </summary>
        public T Dequeue()
        {
            lock (_queue)
            {
                while (_queue.Count == 0)
                    Monitor.Wait(_queue);
                return _queue.Dequeue();
            }
        }
    }
}
