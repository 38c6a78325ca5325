using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Sync.Common.Utils.Collections
{
    /// <summary>
    /// FIFO queue which holds each item (by Equals and GetHashCode) at most once.
    /// </summary>
    /// <typeparam name="T">Type of items.</typeparam>
    public class UniqueQueue<T> : IEnumerable<T>
    {
        private readonly Queue<T> queue = new Queue<T>();
        private readonly HashSet<T> hashSet = new HashSet<T>();

        public int Count
        {
            get { return this.queue.Count; }
        }

        /// <summary>
        /// Adds the item to the end of the queue unless the queue already holds it.
        /// </summary>
        /// <returns>True if the item was added.</returns>
        public bool Enqueue(T item)
        {
            if (!this.hashSet.Add(item))
                return false;

            this.queue.Enqueue(item);
            return true;
        }

        public T Dequeue()
        {
            var item = this.queue.Dequeue();
            this.hashSet.Remove(item);
            return item;
        }

        public T Peek()
        {
            return this.queue.Peek();
        }

        public bool Contains(T item)
        {
            return this.hashSet.Contains(item);
        }

        public bool Contains(Func<T, bool> predicate)
        {
            return this.queue.Any(predicate);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return this.queue.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }
}
