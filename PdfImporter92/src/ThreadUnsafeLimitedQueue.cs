using System.Collections.Generic;

namespace PdfImporter92
{
    /// <summary>
    /// A queue that holds at most a given number of items: an item enqueued when it is full drops
    /// the oldest one. It takes no locks, so one thread at a time may use it.
    /// </summary>
    internal sealed class ThreadUnsafeLimitedQueue<T>
    {
        private readonly Queue<T> queue = new Queue<T>();
        private readonly int limit;

        public ThreadUnsafeLimitedQueue(int limit)
        {
            this.limit = limit;
        }

        public int Count
        {
            get { return queue.Count; }
        }

        public void Enqueue(T item)
        {
            queue.Enqueue(item);
            while (queue.Count > limit)
            {
                queue.Dequeue();
            }
        }

        public T Dequeue()
        {
            return queue.Dequeue();
        }
    }
}
