/*
 * Holds local indexing requests in two queues guarded by one lock: an immediate queue, where
 * related requests are merged into one entry, and a delayed queue, whose entries become available
 * only once their scheduled time has passed. Producers call Enqueue or EnqueueForDelayedIndexing.
 * A consumer thread calls Dequeue, which polls TryDequeue. Between polls it sleeps up to two
 * seconds, or until an urgent request signals the manual-reset event, or until the token is
 * cancelled. TryDequeue serves immediate requests before due scheduled ones.
 * ExtractRequestsForPath and HasFullScanQueued let callers pull out or inspect requests by path.
 */
using System;
using System.Linq;
using System.Threading;
using NLog;
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Utils;
using Sync.Common.Utils.Collections;
using Sync.Common.Utils.Extensions;
using Sync.Desktop.Core.Common.Time;
using Sync.Desktop.Core.Diagnostics;
using Sync.Desktop.Core.Indexer.Local.Impl.Requests;
using Sync.Desktop.Core.Items;
using Sync.Desktop.Core.Items.Indexing;

namespace Sync.Desktop.Core.Indexer.Local.Impl.Queue
{
    public class LocalIndexingRequestQueueSource : IBlockingInternalLocalIndexingQueue
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        public static readonly TimeSpan DefaultRequestsProcessingDelay = TimeSpan.FromSeconds(2);
        public static readonly TimeSpan DelayedIndexingInterval = TimeSpan.FromSeconds(30);

        /// <summary>
        /// Immediate requests, unique and in arrival order; Enqueue collapses related requests into
        /// a single entry here.
        /// </summary>
        private readonly EditableUniqueQueue<LocalIndexingRequest> requests = new EditableUniqueQueue<LocalIndexingRequest>();
        /// <summary>
        /// Delayed requests; TryDequeue takes one only when the entry returned by Peek has reached
        /// its ScheduledIndexingTime.
        /// </summary>
        private readonly UniqueQueue<ScheduledLocalIndexingRequest> scheduledRequests = new UniqueQueue<ScheduledLocalIndexingRequest>();
        
        private readonly ITimeService timeService;
        private readonly object syncRoot = new object();
        /// <summary>
        /// Signalled when an immediately-processed request is enqueued, to wake a waiting Dequeue
        /// early; only TryDequeue resets it, when nothing is ready.
        /// </summary>
        private readonly ManualResetEvent elementForImmediatelyReindexingAddedEvent = new ManualResetEvent(false);
        
        public LocalIndexingRequestQueueSource(ITimeService timeService)
        {
            Guard.NotNull(timeService, "timeService");

            this.timeService = timeService;
        }

        public bool IsEmpty
        {
            get
            {
                lock (syncRoot)
                {
                    // Not-yet-due scheduled requests count too, so this can be false while
                    // TryDequeue still returns null.
                    return scheduledRequests.Count == 0 && requests.Count == 0;
                }
            }
        }

        /// <summary>
        /// Берет из очереди задачу на обработку.
        /// Не блокируется для ожидания значения. Возвращает null, если влида запросов отсутствует.
        /// </summary>
        public LocalIndexingRequest TryDequeue()
        {
            lock (syncRoot)
            {
                if (requests.Count > 0)
                    return requests.Dequeue();
                if (scheduledRequests.Count > 0 && scheduledRequests.Peek().ScheduledIndexingTime <= timeService.GetCurrentTime())
                    return scheduledRequests.Dequeue();
                // The reset happens under the same lock as the Set in Enqueue, so a request added
                // after this point leaves the event signalled and the next wait returns at once.
                elementForImmediatelyReindexingAddedEvent.Reset();
                return null;
            }
        }

        /// <summary>
        /// Удаляет запросы по указанному пути из очереди (игнорирует лишние запросы).
        /// </summary>
        public LocalIndexingRequest[] ExtractRequestsForPath(LocalPath localPath)
        {
            lock (syncRoot)
            {
                // Only the immediate queue is searched; the path itself and everything below it
                // match, while scheduled requests stay queued.
                return requests.ExtractAll(i => i.ItemKey.Path.IsDescendantOrEqual(localPath));
            }
        }

        /// <summary>
        /// Извлекает задачу на сканирование из очереди. Если очередь пуста - блокирует поток.
        /// </summary>
        public LocalIndexingRequest Dequeue(CancellationToken token)
        {
            LocalIndexingRequest request;
            // Alternates polling and waiting until TryDequeue yields a request; each pass throws
            // OperationCanceledException once the token is cancelled.
            while (true)
            {
                request = TryDequeue();
                token.ThrowIfCancellationRequested();
                if (request != null)
                    break;
                WaitRequestReady(token);
            }
            return request;
        }

        public void Enqueue(LocalIndexingRequest request)
        {
            lock (syncRoot)
            {
                // Related means equal keys, one request's scope covering the other's, or equal
                // move requests (see AreRequestsRelated).
                var sameRequests = requests.Where(r => AreRequestsRelated(request, r)).ToList();
                if (!sameRequests.Any())
                {
                    Logger.Trace("Requested indexing {0}. Depth: {1}. Has subscribers: {2}", request.ItemKey, request.IndexingDepth, request.HasSubscribers);
                    requests.Enqueue(request);
                    // Only urgent requests wake the consumer; others are picked up when the
                    // current wait of up to two seconds runs out.
                    if (request.IsShouldBeProcessedImmediately)
                        elementForImmediatelyReindexingAddedEvent.Set();
                }
                else
                {
                    sameRequests.Add(request);

                    // Shortest path wins, ties go to the higher IndexingDepth value; e.g. a queued
                    // WithSubFolders request for C:\A (2 segments) and a new one for C:\A\b\c.txt
                    // (4 segments) leave the C:\A request.
                    var requestForScan = sameRequests
                        .OrderBy(r => r.ItemKey.Path.SegmentCount)
                        .ThenByDescending(r => r.IndexingDepth)
                        .First();
                    // The first queued related request is swapped for the chosen one in place and
                    // the others are removed, so the merged request keeps the earliest position;
                    // the new request is not in the list yet, so ChangeItems skips it.
                    requests.ChangeItems(requestForScan, sameRequests);
                    foreach (var r in sameRequests)
                    {
                        Logger.Trace("Request for {0} subscribed to {1}", r.ItemKey.Path, requestForScan.ItemKey.Path);
                        // Runs for the chosen request too, since it is itself part of
                        // sameRequests.
                        r.ReplaceIndexingCompleted(requestForScan);
                    }
                }

                // Only the immediate queue counts toward the 1000 threshold, and LogOnceEvery
                // limits the error to once per five minutes.
                if (requests.Count > 1000)
                    Logger.LogOnceEvery(TimeSpan.FromMinutes(5), LogLevel.Error, "Local indexer queue has {0} requests", requests.Count);
            }
        }

        /// <summary>
        /// Проверяет наличие полного сканирования в очереди для одного из указанных путей.
        /// </summary>
        public bool HasFullScanQueued(System.Collections.Generic.IEnumerable<LocalPath> mappingsPaths)
        {
            lock (syncRoot)
            {
                // Matches on exact path in either queue, regardless of the request's depth or
                // type.
                return 
                    mappingsPaths.Select(
                        mappingsPath => 
                            requests.Contains(lk => lk.ItemKey.Path == mappingsPath) || scheduledRequests.Contains(lk => lk.ItemKey.Path == mappingsPath)).
                            Any(v => v);
            }
        }

        /// <summary>
        /// Добавляет запрос на обработку в очередь.
        /// </summary>
        public void Enqueue(LocalItemKey itemKey, IndexingDepth indexingDepth, Action<LocalItemKey, bool> completedDelegate)
        {
            Enqueue(new LocalIndexingRequest(itemKey, indexingDepth, completedDelegate));
        }
        
        /// <summary>
        /// Добавить в очередь на отложенное сканирование.
        /// </summary>
        public void EnqueueForDelayedIndexing(LocalItemKey itemKey, IndexingDepth indexingDepth)
        {
            lock (syncRoot)
            {
                // Due time is now plus thirty seconds, e.g. a request made at 12:00:00 becomes
                // available at 12:00:30.
                var scheduledTime = timeService.GetCurrentTime().Add(DelayedIndexingInterval);
                var request = new ScheduledLocalIndexingRequest(itemKey, scheduledTime, indexingDepth);
                // Unlike Enqueue, there is no merging: the request is dropped only if an equal one
                // is already in either queue.
                if (requests.Contains(request) || scheduledRequests.Contains(request))
                    return;
                scheduledRequests.Enqueue(request);
            }
        }

        public void CreateStateReport(System.IO.TextWriter textWriter)
        {
            lock (syncRoot)
            {
                textWriter.WriteLine("Requests:");
                TextSerializer.SerializeTo(textWriter, requests);
                textWriter.WriteLine("Scheduled requests:");
                TextSerializer.SerializeTo(textWriter, scheduledRequests);
            }
        }

        private static bool AreRequestsRelated(LocalIndexingRequest request1, LocalIndexingRequest request2)
        {
            // Move requests relate only to an equal move request, and a move never relates to a
            // non-move; otherwise equal keys or covering scopes decide.
            var moveRequest1 = request1 as LocalMoveIndexingRequest;
            var moveRequest2 = request2 as LocalMoveIndexingRequest;
            if (moveRequest1 != null && moveRequest2 != null)
                return moveRequest1 == moveRequest2;
            if (moveRequest1 != null || moveRequest2 != null)
                return false;
            return RequestIsParentRequestForAnother(request1, request2) || RequestIsParentRequestForAnother(request2, request1) || 
                request1.ItemKey == request2.ItemKey;
        }

        private static bool RequestIsParentRequestForAnother(LocalIndexingRequest checkedParent, LocalIndexingRequest checkedDescendant)
        {
            // Files and SelfOnly cover nothing. WithoutSubFolders covers only files directly
            // inside, e.g. C:\A covers C:\A\x.txt but not C:\A\B or C:\A\B\y.txt. WithSubFolders
            // covers anything strictly below.
            if (checkedParent.ItemKey.Type == FileSystemEntryType.File)
                return false;
            switch (checkedParent.IndexingDepth)
            {
                case IndexingDepth.SelfOnly:
                    return false;
                case IndexingDepth.WithoutSubFolders:
                    return checkedDescendant.ItemKey.Path.Parent == checkedParent.ItemKey.Path && checkedDescendant.ItemKey.Type == FileSystemEntryType.File;
                case IndexingDepth.WithSubFolders:
                    return checkedDescendant.ItemKey.Path.IsDescendant(checkedParent.ItemKey.Path);
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void WaitRequestReady(CancellationToken cancellationToken)
        {
            TimeSpan waitTime;
            lock (syncRoot)
            {
                // Wait until the head scheduled request is due, capped at two seconds: due in 0.5
                // s waits 0.5 s, due in 20 s waits 2 s, overdue by 1 s returns at once so the loop
                // polls again.
                waitTime = scheduledRequests.Any()
                    ? scheduledRequests.Peek().ScheduledIndexingTime - timeService.GetCurrentTime()
                    : DefaultRequestsProcessingDelay;
                if (waitTime > DefaultRequestsProcessingDelay)
                    waitTime = DefaultRequestsProcessingDelay;
                if (waitTime.TotalMilliseconds < 0.0)
                    return;
            }
            
            // Waits outside the lock so producers can enqueue and Set meanwhile; returns early on
            // the event or on cancellation.
            WaitHandle.WaitAny(new WaitHandle[]{elementForImmediatelyReindexingAddedEvent, cancellationToken.WaitHandle}, waitTime);
        }

    }
}
