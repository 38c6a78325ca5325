/*
 * Bounded queue backed by a Queue<T> preallocated to the capacity; when full, Enqueue drops the
 * front item before adding, so Count never exceeds the capacity and enumeration runs from oldest
 * to newest.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Sync.Common.Contracts;

namespace Sync.Common.Utils.Collections
{
    /// <summary>
    /// Queue of a fixed capacity; enqueuing into a full queue drops the oldest item.
    /// </summary>
    /// <typeparam name="T">Type of items.</typeparam>
    public class CircularQueue<T> : IEnumerable<T>
    {
        private readonly Queue<T> items;
        private readonly int capacity;

        public CircularQueue(int capacity)
        {
            Guard.Requires(capacity > 0, "capacity");

            this.capacity = capacity;
            this.items = new Queue<T>(capacity);
        }

        public int Count
        {
            get { return this.items.Count; }
        }

        public void Enqueue(T item)
        {
            // Example: capacity 3 holding 1, 2, 3; Enqueue(4) removes 1 and leaves 2, 3, 4.
            if (this.items.Count == this.capacity)
            {
                this.items.Dequeue();
            }

            this.items.Enqueue(item);
        }

        public IEnumerator<T> GetEnumerator()
        {
            // Enqueuing while this enumeration is running makes the Queue<T> enumerator throw on
            // its next step.
            return this.items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }
}
