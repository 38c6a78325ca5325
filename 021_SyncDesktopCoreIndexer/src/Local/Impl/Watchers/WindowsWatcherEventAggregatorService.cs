/*
 * Pairs file system watcher events so that a delete followed shortly by a matching create is
 * reported as one move. Incoming events are routed under a shared lock to one of two
 * AggregationHandler instances, one for folders and one for files. Each handler holds back at most
 * one delete and appends events in order to the eventsToFire queue. One scheduled task releases a
 * held delete once it is older than MoveWaitTime. The other drains eventsToFire and raises
 * AggregatedWatcherEvent on its own thread.
 */
#region

using System;
using System.Collections.Concurrent;
using System.ComponentModel.Composition;
using System.Threading;
using JetBrains.Annotations;
using NLog;
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Utils.Extensions;
using Sync.Desktop.Core.Common.Services.Impl;
using Sync.Desktop.Core.Common.Tasks;
using Sync.Desktop.Core.Common.Tasks.Impl;
using Sync.Desktop.Core.Common.Time;

#endregion

namespace Sync.Desktop.Core.Indexer.Local.Impl.Watchers
{
    /// <summary>
    ///     Aggregates watcher events, turning a delete followed by a matching create into a move.
    /// </summary>
    public class WindowsWatcherEventAggregatorService : Service, IWatcherEventAggregator
    {
        private static readonly NLog.Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// How long a delete is held waiting for a matching create. For example, a delete recorded
        /// at 10.0 s is released by the expiry check only once the current time exceeds 11.0 s.
        /// </summary>
        private static readonly TimeSpan MoveWaitTime = TimeSpan.FromSeconds(1);

        private readonly ITaskScheduler taskScheduler;

        private readonly ITimeService timeService;

        private readonly AggregationHandler fileEventAggregationHandler;

        private readonly AggregationHandler folderEventAggregationHandler;

        /// <summary>
        /// Guards both handlers' pending state. OnWatcherEvent and ReleaseExpiredPendingEvent both
        /// take it, so a delete cannot be released while a create is being paired with it.
        /// </summary>
        private readonly object syncRoot = new object();

        /// <summary>
        /// FIFO hand-off between the locked aggregation side and EventFiringTask. Subscribers run
        /// on the consuming task outside syncRoot, so their work does not hold the lock that
        /// watcher events need.
        /// </summary>
        private readonly BlockingCollection<WatcherEventArgs> eventsToFire = new BlockingCollection<WatcherEventArgs>();

        /// <summary>
        ///     Initializes a new instance of the <see cref="WindowsWatcherEventAggregatorService" /> class.
        /// </summary>
        /// <param name="timeService">The time service.</param>
        /// <param name="taskScheduler">The task scheduler.</param>
        public WindowsWatcherEventAggregatorService(ITimeService timeService, ITaskScheduler taskScheduler)
        {
            Guard.NotNull(timeService, "timeService");
            Guard.NotNull(taskScheduler, "taskScheduler");

            this.timeService = timeService;
            this.taskScheduler = taskScheduler;

            this.fileEventAggregationHandler = new AggregationHandler(this);
            this.folderEventAggregationHandler = new AggregationHandler(this);
        }

        /// <summary>
        ///     Occurs the aggregated watcher event.
        /// </summary>
        public event EventHandler<WatcherEventArgs> AggregatedWatcherEvent;

        /// <summary>
        ///     Called when watcher event occurs.
        /// </summary>
        /// <param name="watcherEvent">The watcher event.</param>
        public void OnWatcherEvent(WatcherEventArgs watcherEvent)
        {
            Guard.NotNull(watcherEvent, "watcherEvent");

            lock (this.syncRoot)
            {
                // Folders and files are aggregated separately, so a pending file delete never
                // pairs with a folder create, and a pending folder delete never pairs with a file
                // create.
                if (watcherEvent.IsFolder)
                {
                    this.folderEventAggregationHandler.OnWatcherEvent(watcherEvent);
                    return;
                }

                this.fileEventAggregationHandler.OnWatcherEvent(watcherEvent);
            }
        }

        /// <summary>
        ///     Called when service is started.
        /// </summary>
        protected override void DoStart()
        {
            // Both tasks go into the service's default task group, which DoStop stops as a whole.
            this.taskScheduler.AddTask(new EventFiringTask(this), this.DefaultTaskGroupID,
                TimeSpan.Zero, TimeSpan.FromSeconds(1));
            this.taskScheduler.AddTask(new WatcherEventAggregationTask(this), this.DefaultTaskGroupID,
                TimeSpan.Zero, TimeSpan.FromSeconds(1));
        }

        /// <summary>
        ///     Called when service is stopped.
        /// </summary>
        protected override void DoStop()
        {
            this.taskScheduler.StopTasksByGroup(this.DefaultTaskGroupID);
        }

        /// <summary>
        ///     Releases expired pending event.
        /// </summary>
        private void ReleaseExpiredPendingEvent()
        {
            lock (this.syncRoot)
            {
                this.folderEventAggregationHandler.ReleaseExpiredPendingEvent();
                this.fileEventAggregationHandler.ReleaseExpiredPendingEvent();
            }
        }

        /// <summary>
        ///     Called when aggregated watcher event occurs.
        /// </summary>
        /// <param name="args">The arguments.</param>
        private void OnAggregatedWatcherEvent(WatcherEventArgs args)
        {
            this.AggregatedWatcherEvent.RaiseEvent(this, args);
        }

        #region Nested type: AggregationHandler

        private class AggregationHandler
        {
            private readonly WindowsWatcherEventAggregatorService owner;

            /// <summary>
            /// The one delete held back for possible pairing, or null. An earlier held delete is
            /// flushed when a newer delete arrives, so only the latest delete can become a move.
            /// </summary>
            private WatcherEventArgs previousPendingDeleteEvent;

            /// <summary>
            /// Time service reading taken when the pending delete arrived.
            /// ReleaseExpiredPendingEvent compares it with MoveWaitTime.
            /// </summary>
            private TimeSpan peviousEventTime;

            public AggregationHandler(WindowsWatcherEventAggregatorService owner)
            {
                this.owner = owner;
            }

            /// <summary>
            /// Events leave through eventsToFire in arrival order, except that a held delete and
            /// its matching create are replaced by a single move event.
            /// </summary>
            public void OnWatcherEvent(WatcherEventArgs watcherEvent)
            {
                if (watcherEvent.ChangeType == WatcherChangeType.Deleted)
                {
                    if (this.previousPendingDeleteEvent != null)
                    {
                        this.owner.eventsToFire.Add(this.previousPendingDeleteEvent);
                    }

                    this.previousPendingDeleteEvent = watcherEvent;
                    this.peviousEventTime = this.owner.timeService.GetCurrentTime();
                    return;
                }

                if (watcherEvent.ChangeType == WatcherChangeType.Created &&
                    this.previousPendingDeleteEvent != null)
                {
                    LocalPath oldPath = this.previousPendingDeleteEvent.Path;
                    LocalPath newPath = watcherEvent.Path;

                    // A move needs equal names, equal GetAncestorPath(1) results, the same folder
                    // flag and different parents. For example, deleting x.txt in one folder and
                    // creating x.txt in another qualifies only if the ancestor paths also match. A
                    // delete and create in the same parent fail the last check.
                    if (oldPath.Name == newPath.Name && oldPath.GetAncestorPath(1) == newPath.GetAncestorPath(1) &&
                        this.previousPendingDeleteEvent.IsFolder == watcherEvent.IsFolder &&
                        oldPath.Parent != newPath.Parent)
                    {
                        Logger.Debug("Detected move from '{0}' to '{1}'", oldPath, newPath);
                        // The move event is built from the new path, the old path and the folder
                        // flag; neither the original delete nor the create is emitted.
                        this.owner.eventsToFire.Add(new WatcherEventArgs(newPath, oldPath, watcherEvent.IsFolder));
                    }
                    else
                    {
                        // No match: the held delete goes first, then the create, keeping their
                        // original order.
                        this.owner.eventsToFire.Add(this.previousPendingDeleteEvent);
                        this.owner.eventsToFire.Add(watcherEvent);
                    }

                    this.previousPendingDeleteEvent = null;
                    return;
                }

                // Any other change flushes the held delete ahead of itself, so a delete is never
                // reported after a later event.
                if (this.previousPendingDeleteEvent != null)
                {
                    this.owner.eventsToFire.Add(this.previousPendingDeleteEvent);
                    this.previousPendingDeleteEvent = null;
                }

                this.owner.eventsToFire.Add(watcherEvent);
            }

            public void ReleaseExpiredPendingEvent()
            {
                // The comparison is strictly greater than, so a delete that is exactly
                // MoveWaitTime old is kept until the next check.
                if (this.previousPendingDeleteEvent != null &&
                    this.owner.timeService.GetCurrentTime() > this.peviousEventTime + MoveWaitTime)
                {
                    this.owner.eventsToFire.Add(this.previousPendingDeleteEvent);
                    this.previousPendingDeleteEvent = null;
                }
            }
        }

        #endregion

        #region Nested type: EventFiringTask

        private class WatcherEventAggregationTask : Task
        {
            private static readonly NLog.Logger TaskLogger = LogManager.GetCurrentClassLogger();

            private readonly WindowsWatcherEventAggregatorService owner;

            public WatcherEventAggregationTask(WindowsWatcherEventAggregatorService owner) : base(TaskLogger)
            {
                Guard.NotNull(owner, "owner");

                this.owner = owner;
            }

            protected override void DoWork()
            {
                // A held delete is released only when this task runs, so it may wait somewhat
                // longer than MoveWaitTime.
                this.owner.ReleaseExpiredPendingEvent();
            }
        }

        private class EventFiringTask : Task
        {
            private static readonly NLog.Logger TaskLogger = LogManager.GetCurrentClassLogger();

            private readonly WindowsWatcherEventAggregatorService owner;

            public EventFiringTask(WindowsWatcherEventAggregatorService owner) : base(TaskLogger)
            {
                Guard.NotNull(owner, "owner");

                this.owner = owner;
            }

            protected override void DoWork()
            {
                // GetConsumingEnumerable blocks until an event arrives and throws
                // OperationCanceledException once the task's token is cancelled. Each event is
                // raised on this task's thread.
                foreach (WatcherEventArgs eventArgs in this.owner.eventsToFire.GetConsumingEnumerable(this.CancellationToken))
                {
                    this.owner.OnAggregatedWatcherEvent(eventArgs);
                }
            }
        }
        #endregion
    }
}
