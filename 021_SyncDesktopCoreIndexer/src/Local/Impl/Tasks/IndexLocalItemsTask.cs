/*
 * Runs the local indexing loop: each pass takes the next request from the blocking queue and hands
 * it to the first request processor whose CanProcess accepts it. A RevisionException keeps the
 * current request and retries it on the next pass instead of dequeuing. The loop ends only once
 * cancellation is requested.
 */
#region

using System;
using System.Linq;
using JetBrains.Annotations;
using NLog;
using Sync.Common.Contracts;
using Sync.Common.Utils.Extensions;
using Sync.Desktop.Core.Common.Tasks.Impl;
using Sync.Desktop.Core.Indexer.Local.Impl.Queue;
using Sync.Desktop.Core.Indexer.Local.Impl.RequestProcessors;
using Sync.Desktop.Core.Items;
using Sync.Desktop.Core.Items.Indexing;

#endregion

namespace Sync.Desktop.Core.Indexer.Local.Impl.Tasks
{
    /// <summary>
    ///     Index local items task.
    /// </summary>
    /// <remarks>
    ///     Uses local indexing request queue.
    /// </remarks>
    public class IndexLocalItemsTask : Task
    {
        private static readonly NLog.Logger ClassLogger = LogManager.GetCurrentClassLogger();

        private readonly IBlockingInternalLocalIndexingQueue queue;

        private readonly IRequestProcessor[] requestProcessors;

        /// <summary>
        ///     Initializes a new instance of the <see cref="IndexLocalItemsTask" /> class.
        /// </summary>
        /// <param name="queue">The local indexing queue.</param>
        /// <param name="requestProcessors">The request processors.</param>
        public IndexLocalItemsTask(IBlockingInternalLocalIndexingQueue queue, IRequestProcessor[] requestProcessors)
            : base(ClassLogger)
        {
            Guard.NotNull(queue, "queue");
            Guard.NotNull(requestProcessors, "requestProcessors");

            this.queue = queue;
            this.requestProcessors = requestProcessors;
        }

        /// <summary>
        ///     Does the work.
        /// </summary>
        protected override void DoWork()
        {
            // Stays null until the first Dequeue. indexingFailed starts false, so the first pass
            // dequeues before the request is used.
            LocalIndexingRequest request = null;
            bool indexingFailed = false;

            do
            {
                try
                {
                    if (!indexingFailed)
                    {
                        request = this.queue.Dequeue(this.CancellationToken);
                    }

                    // Array order decides which processor wins when several accept the same
                    // request. First throws InvalidOperationException if none does, and that
                    // exception is not caught here.
                    this.requestProcessors.First(p => p.CanProcess(request))
                        .ProcessRequest(request, this.CancellationToken);
                    
                    indexingFailed = false;
                }
                catch (RevisionException)
                {
                    this.Logger.LogOnceEvery(TimeSpan.FromSeconds(5), LogLevel.Error, "Revision changed while processing indexing request: {0}.", request);
                    // Keeps the same request for a retry on the next pass. The log is limited to
                    // once every five seconds, so a request that keeps failing does not flood it.
                    indexingFailed = true;
                }
                catch (OperationCanceledException ex)
                {
                    // Cancellation during Dequeue or processing lands here, and the loop condition
                    // then ends the task. If indexingFailed was already true it stays true, so the
                    // same request is retried if the loop continues.
                    this.Logger.Debug(ex, "Indexing canceled.");
                }
            }
            while (!this.IsCancellationRequested);
        }
    }
}
