/*
 * A producer-consumer queue that, beyond what BlockingCollection offers, tracks items that have
 * been added but not yet processed and lets a caller block until the queue has drained. Add raises
 * the pending count and resets a manual-reset event. TakeAndProcess takes an item and runs the
 * supplied action, then, even when the action throws, lowers the pending count and sets the event
 * once no items remain pending. WaitUntilEmpty waits on that event, and syncRoot guards
 * the pending count and the event's transitions.
 */
namespace Sync.Common.Utils.Collections
{
    using System;
    using System.Collections.Concurrent;
    using System.Threading;

    /// <summary>
    ///     Collection of values, which supports the Producer/Consumer pattern.
    /// </summary>
    /// <typeparam name="T">The generic type contained by collection.</typeparam>
    public sealed class BlockingQueueWithConfirmation<T> : IDisposable
    {
        #region Fields

        /// <summary>
        ///     Gets a value indicating whether the underlying collection has been marked as complete for adding.
        /// </summary>
        public bool IsAddingCompleted
        {
            get { return this.collection.IsAddingCompleted; }
        }

        /// <summary>
        ///     Gets if the underlying collection is both marked as complete for adding and is empty.
        /// </summary>
        public bool IsCompleted
        {
            get { return this.collection.IsCompleted; }
        }

        /// <summary>
        ///     Gets a value indicating whether the underlying collection is empty.
        /// </summary>
        public bool IsEmpty
        {
            // Counts only items still waiting to be taken; an item that has been taken but is
            // still being processed is not included.
            get { return this.collection.Count == 0; }
        }

        /// <summary>
        ///     Gets the number of elements in the underlying collection.
        /// </summary>
        public int Count
        {
            get { return this.collection.Count; }
        }

        /// <summary>
        ///     Gets the number of elements which were added to the queue, but not processed yet.
        /// </summary>
        public int PendingProcessingElementCount
        {
            get
            {
                lock (this.syncRoot)
                {
                    // Unlike Count, this includes items that have been taken but whose processing
                    // action has not yet returned.
                    return this.pendingProcessingElementCount;
                }
            }
        }

        /// <summary>
        ///     Add an item to the underlying collection.
        /// </summary>
        /// <param name="item">The item to add to the collection.</param>
        public void Add(T item)
        {
            lock (this.syncRoot)
            {
                // The event is reset and the count raised before the item becomes visible, so a
                // consumer can't finish the item and set the event ahead of this reset, and a
                // waiter can't pass while the item is in flight.
                this.emptyWaitHandle.Reset();
                ++this.pendingProcessingElementCount;
            }

            // Once CompleteAdding has been called, BlockingCollection.Add throws
            // InvalidOperationException.
            this.collection.Add(item);
        }

        /// <summary>
        ///     Mark the collection as no longer accepting additions.
        /// </summary>
        public void CompleteAdding()
        {
            this.collection.CompleteAdding();
        }

        /// <summary>
        ///     Removes item from the underlying collection and processes it.
        /// </summary>
        /// <param name="processAction">The action to processed taken element.</param>
        /// <param name="cancellationToken">
        ///     A CancellationToken that can be used to cancel the take operation.
        /// </param>
        /// <returns>The taken item.</returns>
        public T TakeAndProcess(Action<T> processAction, CancellationToken cancellationToken)
        {
            // Take blocks until an item is available. It throws OperationCanceledException when
            // the token is cancelled and InvalidOperationException once adding is complete and the
            // collection is empty.
            T result = this.collection.Take(cancellationToken);
            try
            {
                processAction(result);
            }
            finally
            {
                // Running this in finally keeps the pending count in step with Take even when the
                // action throws, so the exception reaches the caller with the count already
                // lowered.
                this.CompleteElementProcessing();
            }

            return result;
        }

        /// <summary>
        ///     Blocks the current thread until the underlying collection is empty or the timeout occurs.
        /// </summary>
        /// <param name="timeout">The elapsed TimeSpan for which to block.</param>
        /// <returns>True if the underlying collection is empty; false if wait timed out.</returns>
        public bool WaitUntilEmpty(TimeSpan timeout)
        {
            // A new queue starts signalled, so waiting before anything has been added returns true
            // at once.
            return this.emptyWaitHandle.WaitOne(timeout);
        }

        #endregion Fields

        /// <summary>
        /// Completes element processing.
        /// </summary>
        private void CompleteElementProcessing()
        {
            lock (this.syncRoot)
            {
                // Keeps completions from outnumbering additions; the exception leaves the count
                // unchanged.
                if (this.pendingProcessingElementCount <= 0)
                {
                    throw new InvalidOperationException("Cannot complete more pending elements than were taken.");
                }

                --this.pendingProcessingElementCount;
                // The event is set when no added item is still waiting or being processed.
                if (this.pendingProcessingElementCount == 0)
                {
                    this.emptyWaitHandle.Set();
                }
            }
        }

        #region Implementation of IDisposable

        /// <summary>
        /// Disposes any underlying items which require explicit closeout.
        /// </summary>
        public void Dispose()
        {
            // Disposes both the collection and the event; the queue can't be used afterwards.
            this.collection.Dispose();
            this.emptyWaitHandle.Dispose();
        }

        #endregion Implementation of IDisposable

        #region Fields

        /// <summary>
        ///     Blocked collection itself.
        /// </summary>
        private readonly BlockingCollection<T> collection = new BlockingCollection<T>();

        /// <summary>
        /// The manual reset empty wait handle.
        /// </summary>
        private readonly ManualResetEvent emptyWaitHandle = new ManualResetEvent(true);

        /// <summary>
        /// Root object for syncronization.
        /// </summary>
        private readonly object syncRoot = new object();

        /// <summary>
        ///     Counter of elements added and not processed yet.
        /// </summary>
        private int pendingProcessingElementCount;

        #endregion Fields
    }
}
