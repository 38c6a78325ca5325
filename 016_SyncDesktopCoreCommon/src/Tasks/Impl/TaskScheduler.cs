/*
 * Runs ITask instances on the thread pool at scheduled times, either once or repeatedly, with a
 * fixed or a growing period. AddTask builds a ScheduleItem, adds it to a shared list guarded by
 * scheduleLock, and signals the dispatcher thread. That thread, started by DoStart, picks the
 * earliest due Scheduled item while fewer than MaxRunningTasks items are Queued or InProcess,
 * marks it Queued and hands it to ProcessItem on the pool. ProcessItem runs the task, then
 * reschedules a periodic item or removes it and raises Completed. Canceling removes items that are
 * not running, and stopping also waits for every targeted item's Completed event.
 */
namespace Sync.Desktop.Core.Common.Tasks.Impl {
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Threading;

	using NLog;

	using Sync.Common.Contracts;
	using Sync.Common.Utils;
	using Sync.Common.Utils.Extensions;
	using Sync.Desktop.Core.Common.Services;
	using Sync.Desktop.Core.Common.Services.Impl;
	using Sync.Desktop.Core.Common.Threading;
	using Sync.Desktop.Core.Common.Time;
	using Sync.Desktop.Core.Diagnostics;

    public sealed class TaskScheduler : Service, ITaskScheduler, IDiagnosticStateProvider {
        #region Constants
        /// <summary>
        /// Upper bound on each dispatcher wait, so the loop rechecks ShouldStopProcessing and due
        /// times at least once a second even without a signal.
        /// </summary>
        private static readonly TimeSpan EventTimeout = TimeSpan.FromSeconds (1);
        /// <summary>
        /// How often InternalStopTasks rechecks its items when itemCompleted is not signaled.
        /// </summary>
        private static readonly TimeSpan StoppingTaskPollingPeriod = TimeSpan.FromMilliseconds (100);
        /// <summary>
        /// Wait time after which InternalStopTasks logs, once, the tasks that have not stopped.
        /// </summary>
        private static readonly TimeSpan StoppingTaskTimeoutNotificationPeriod = TimeSpan.FromSeconds (25);
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger ();
        private const string MainThreadName = "Task Scheduler Thread";
        #endregion
        
        #region Fields
        private readonly List<ScheduleItem> schedule = new List<ScheduleItem> ();
        /// <summary>
        /// Set after every add, cancel and finished run, so the dispatcher re-evaluates the
        /// schedule at once instead of waiting out its timeout.
        /// </summary>
        private readonly AutoResetEvent scheduleChanged = new AutoResetEvent (false);
        /// <summary>
        /// Set after each Completed event is raised, which wakes InternalStopTasks early.
        /// </summary>
        private readonly AutoResetEvent itemCompleted = new AutoResetEvent (false);
        private readonly object scheduleLock = new object ();
        private readonly ITimeService timeService;
        private Thread mainThread;
        /// <summary>
        /// The default means no limit. CanProcessItems reads it under the lock, so a change affects
        /// only later dispatch decisions and does not stop running items. A value of zero or less
        /// dispatches nothing.
        /// </summary>
        private volatile int maxRunningTasks = int.MaxValue;
        #endregion
        
        #region Constructors
        public TaskScheduler (ITimeService timeService) {
            Guard.NotNull (timeService, "timeService");
            
            this.timeService = timeService;
        }
        #endregion
        
        #region Public Properties
        public int MaxRunningTasks {
            get { return maxRunningTasks; }
            set { maxRunningTasks = value; }
        }
        #endregion
        
		#region Private Properties
		/// <summary>
		/// Checked by the dispatcher loop and by ProcessItem before a task starts. It becomes true
		/// once the service status is Stopping, Stopped or Failed.
		/// </summary>
		private bool ShouldStopProcessing {
			get { return Status.IsOneOf (ServiceStatus.Stopping, ServiceStatus.Stopped, ServiceStatus.Failed); }
		}
		#endregion

        #region Public Methods
        public IScheduleItem AddTask (ITask task, Guid groupID) {
            Guard.NotNull (task, "task");
            
            // Zero delay and no period give a one-shot item that runs on the dispatcher's next
            // pass.
            return AddTask (task, groupID, TimeSpan.Zero);
        }

        /// <summary>
        /// A null period runs the task once. With a period, each later run is due one period after
        /// the previous run started.
        /// </summary>
        public IScheduleItem AddTask (ITask task, Guid groupID, TimeSpan delay, TimeSpan? period = null, EventHandler<ScheduleItemCompletedEventArgs> scheduleItemCompletedEventHandler = null) {
            Guard.NotNull (task, "task");
            Guard.Requires (delay >= TimeSpan.Zero, "delay", "delay >= TimeSpan.Zero");
            Guard.Requires (!period.HasValue || period.Value > TimeSpan.Zero, "period", "!period.HasValue || period.Value > TimeSpan.Zero");

            return AddScheduleItem (task, groupID, delay, period, null, null, scheduleItemCompletedEventHandler);
        }

        /// <summary>
        /// The period grows after every run. For startingPeriod 10s, multiplier 2 and maxPeriod
        /// 60s, the growth happens before the next time is computed, so the gaps after the first
        /// run are 20s, 40s, 60s, 60s. A multiplier of 1 keeps 10s.
        /// </summary>
        public IScheduleItem AddTask (ITask task, Guid groupID, TimeSpan delay, TimeSpan startingPeriod, double periodMultiplier, TimeSpan? maxPeriod = null
                                      , EventHandler<ScheduleItemCompletedEventArgs> scheduleItemCompletedEventHandler = null) {
            Guard.NotNull (task, "task");
            Guard.Requires (delay >= TimeSpan.Zero, "delay", "delay >= TimeSpan.Zero");
            Guard.Requires (startingPeriod > TimeSpan.Zero, "startingPeriod", "startingPeriod > TimeSpan.Zero");
            Guard.Requires (periodMultiplier >= 1, "periodMultiplier");

            return AddScheduleItem (task, groupID, delay, startingPeriod, periodMultiplier, maxPeriod, scheduleItemCompletedEventHandler);
        }

        /// <summary>
        /// Items that are not in this scheduler's list, or that have already been removed, are
        /// dropped by InternalGetItems and left alone.
        /// </summary>
        public void CancelTasks (IEnumerable<IScheduleItem> scheduleItems) {
            Guard.NotNull (scheduleItems, "scheduleItems");

            InternalCancelTasks (InternalGetItems (scheduleItems));
        }

        public void CancelTasksByGroups (IEnumerable<Guid> groupIDs) {
            Guard.NotNull (groupIDs, "groupIDs");

            InternalCancelTasks (InternalGetItemsByGroups (groupIDs));
        }

        /// <summary>
        /// Serializes a snapshot of the schedule, so the report does not hold the lock while it
        /// writes.
        /// </summary>
        public void CreateStateReport (TextWriter textWriter) {
            TextSerializer.SerializeTo (textWriter, GetScheduleItems (), 3);
        }

        public int GetScheduleItemCount () {
            lock (scheduleLock) {
                return schedule.Count;
            }
        }

        /// <summary>
        /// Counts items of every status whose group is in the set. Duplicate IDs count only once.
        /// </summary>
        public int GetScheduleItemCountByGroups (IEnumerable<Guid> groupIDs) {
            Guard.NotNull (groupIDs, "groupIDs");

            var groupIDSet = new HashSet<Guid> (groupIDs);
            lock (scheduleLock) {
                return schedule.Count (item => groupIDSet.Contains (item.GroupID));
            }
        }

        /// <summary>
        /// Returns a copied array, so later schedule changes are not reflected in it.
        /// </summary>
        public IEnumerable<IScheduleItem> GetScheduleItems () {
            return InternalGetItems ();
        }

        public IEnumerable<IScheduleItem> GetScheduleItemsByGroups (IEnumerable<Guid> groupIDs) {
            Guard.NotNull (groupIDs, "groupIDs");

            return InternalGetItemsByGroups (groupIDs);
        }

        /// <summary>
        /// Blocks the caller until every matching item has raised Completed, which for a running
        /// item means until its task returns.
        /// </summary>
        public void StopTasks (IEnumerable<IScheduleItem> scheduleItems) {
            Guard.NotNull (scheduleItems, "scheduleItems");

            InternalStopTasks (InternalGetItems (scheduleItems));
        }

        public void StopTasksByGroups (IEnumerable<Guid> groupIDs) {
            Guard.NotNull (groupIDs, "groupIDs");

            InternalStopTasks (InternalGetItemsByGroups (groupIDs));
        }
        #endregion

        #region Protected Methods
        /// <summary>
        /// A background thread does not keep the process alive if the scheduler is never stopped.
        /// </summary>
        protected override void DoStart () {
            mainThread = new Thread (ProcessItems) { Name = MainThreadName, IsBackground = true };
            mainThread.Start ();
        }

        /// <summary>
        /// Stops every item first, so running tasks are canceled and awaited, and then joins the
        /// dispatcher thread. mainThread is assigned only in DoStart, so this expects DoStart to
        /// have run.
        /// </summary>
        protected override void DoStop () {
            // Cancel all tasks in schedule.
            InternalStopTasks (InternalGetItems ());
            
            // Wait until process thread stops.
            mainThread.Join ();
        }
        #endregion
        
        #region Private Methods
        /// <summary>
        /// Must be called under scheduleLock. It changes only items that have a multiplier. For
        /// example, 10s times 1.5 gives 15s, and a result above MaxPeriod is replaced by MaxPeriod.
        /// </summary>
        private static void UpdateScheduletedItemPeriod (ScheduleItem item) {
            if (item.PeriodMultiplier.HasValue) {
                item.Period = TimeSpan.FromSeconds (item.Period.Value.TotalSeconds * item.PeriodMultiplier.Value);
                if (item.MaxPeriod.HasValue && item.Period > item.MaxPeriod) {
                    item.Period = item.MaxPeriod;
                }
            }
        }
        
        private IScheduleItem AddScheduleItem (ITask task, Guid groupID, TimeSpan delay, TimeSpan? startingPeriod, double? periodMultiplier, 
                                               TimeSpan? maxPeriod = null, EventHandler<ScheduleItemCompletedEventArgs> scheduleItemCompletedEventHandler = null) {
            
            // NextRunTime is stored as an absolute time on the time service's clock, so a 5s delay
            // added at time 100s is due at 105s.
            var scheduleItem = new ScheduleItem (task, groupID, timeService.GetCurrentTime () + delay, startingPeriod, periodMultiplier, maxPeriod);
            
            if (scheduleItemCompletedEventHandler != null) {
                // The handler is attached before the item enters the list, so the dispatcher
                // cannot complete the item before the handler is in place.
                scheduleItem.Completed += scheduleItemCompletedEventHandler;
            }
            
            lock (scheduleLock) {
                schedule.Add (scheduleItem);

                Logger.Trace ("Scheduled item for group {0}", scheduleItem.GroupID);
            }
            
            // Signaled after the lock is released. A dispatcher waiting up to a second for a later
            // item then sees the new one at once.
            scheduleChanged.Set ();

            return scheduleItem;
        }
            
        /// <summary>
        /// Copying under the lock lets callers enumerate without holding scheduleLock.
        /// </summary>
        private ScheduleItem[] InternalGetItems () {
            lock (scheduleLock) {
                return schedule.ToArray ();
            }
        }

        private ScheduleItem[] InternalGetItems (IEnumerable<IScheduleItem> items) {
            lock (scheduleLock) {
                // Intersect compares by reference, since ScheduleItem does not override Equals. It
                // also drops duplicates in the input and any items no longer in the schedule.
                return items.OfType<ScheduleItem> ().Intersect (schedule).ToArray ();
            }
        }

        /// <summary>
        /// Builds the set outside the lock so that enumerating the caller's sequence does not
        /// happen while scheduleLock is held.
        /// </summary>
        private ScheduleItem[] InternalGetItemsByGroups (IEnumerable<Guid> groupIDs) {
            var groupIDSet = new HashSet<Guid> (groupIDs);
            lock (scheduleLock) {
                return schedule.Where (item => groupIDSet.Contains (item.GroupID)).ToArray ();
            }
        }

        // Cancels all tasks
        private void InternalCancelTasks (ScheduleItem[] items) {
            // Every target that has not raised Completed gets its task canceled and IsCanceled
            // set. Scheduled or Queued items are removed now and complete here, and a Queued item
            // later returns early in ProcessItem. InProcess items stay in the list until their run
            // ends, and ProcessItem then removes them because IsCanceled is set.
            var itemsToComplete = new List<ScheduleItem> ();
            
            lock (scheduleLock) {
                foreach (var item in items.Where (item => !item.HasRaisedCompletedEvent)) {
                    item.Cancel ();
    
                    if (item.Status.IsOneOf (ScheduleItemStatus.Scheduled, ScheduleItemStatus.Queued)) {
                        MarkCompletedAndRemoveFromSchedule (item);
                        itemsToComplete.Add (item);
                    }
                }
            }
            
            scheduleChanged.Set ();
            // Completed handlers run after the lock is released, so a handler can call back into
            // the scheduler without blocking.
            itemsToComplete.ForEach (OnItemCompleted);
        }

        // Cancels all tasks and waits for running tasks to hault
        private void InternalStopTasks (ScheduleItem[] items) {
            // Cancel all tasks.
            InternalCancelTasks (items);
            
            // Wait until all tasks will stop.
            var totalWaitTime = TimeSpan.Zero;
            // Waits with no limit until every item has raised Completed. totalWaitTime adds a full
            // polling period even when itemCompleted wakes the loop early, so the 25s warning is
            // approximate.
            var loggedWait = false;
            while (items.Any (item => !item.HasRaisedCompletedEvent)) {
                itemCompleted.WaitOne (StoppingTaskPollingPeriod);
                totalWaitTime += StoppingTaskPollingPeriod;

                if (totalWaitTime >= StoppingTaskTimeoutNotificationPeriod && !loggedWait) {
                    Logger.Fatal ("Tasks failed to stop after {0} seconds. Waiting for tasks: {1}", (int)totalWaitTime.TotalSeconds, string.Join (";", items.Select (i => i.Task)));
                    loggedWait = true;
                }
            }
        }    

        /// <summary>
        /// Must be called with scheduleLock held. It is the only place items leave the list.
        /// </summary>
        private void MarkCompletedAndRemoveFromSchedule (ScheduleItem item) {
            item.NextRunTime = TimeSpan.MinValue;
            item.Status = ScheduleItemStatus.Completed;

            schedule.Remove (item);

            Logger.Trace ("Item removed from group {0}", item.GroupID);
        }

        /// <summary>
        /// On each pass under the lock, the loop takes the earliest Scheduled item if the running
        /// limit allows. A due item is marked Queued so the next pass skips it and it counts toward
        /// the limit. Otherwise the loop waits until the item is due, capped at one second: due in
        /// 300ms waits 300ms, and due in 5s waits 1s and then rechecks. After a dispatch it loops
        /// without waiting, to pick up further due items.
        /// </summary>
        private void ProcessItems () {
            while (!ShouldStopProcessing) {
                ScheduleItem itemToProcess = null;
                var timeout = EventTimeout;
                lock (scheduleLock) {
                    if (CanProcessItems ()) {
                        var item = GetNextItem ();
                        if (item != null) {
                            var remainingTime = item.NextRunTime - timeService.GetCurrentTime ();
                            if (remainingTime <= TimeSpan.Zero) {
                                // Mark in-process now, so that we don't accidentally pick it up again
                                item.Status = ScheduleItemStatus.Queued;
                                itemToProcess = item;
                            } else {
                                timeout = Functions.Min (remainingTime, EventTimeout);
                            }
                        }
                    }
                }
                
                if (itemToProcess != null) {
                    // itemToProcess is declared inside the loop body, so each queued closure
                    // captures its own item.
                    ThreadPool.QueueUserWorkItem (state => ProcessItem (itemToProcess));
                } else {
                    scheduleChanged.WaitOne (timeout);
                }
            }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage ("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Don't want any thrown exceptions to crash the application")]
        private void ProcessItem (ScheduleItem item) {
            lock (scheduleLock) {
                if (ShouldStopProcessing || item.Status == ScheduleItemStatus.Completed) {
                    return;
                }

                item.Status = ScheduleItemStatus.InProcess;
            }
            
            // Get time before task is processed to properly calculate schedule interval.
            var nextRunTime = timeService.GetCurrentTime ();
            // Task.Run may still throw, for example when ThrowOnError is set or the task is
            // already running. Catching here keeps a pool thread from ending the process.
            try {
                item.Task.Run ();
            } catch (Exception e) {
                Logger.ErrorException (e, "Error while running task '{0}'.", item.Task.DisplayName);
            } finally {
                // A periodic item that was not canceled is rescheduled from the time taken before
                // the run, so the period runs from start to start. With a 10s period, a run that
                // starts at 100s and takes 3s is next due at 110s, and a run longer than its
                // period is due again at once. Otherwise the item is removed, and Completed is
                // raised after the lock is released.
                var completed = false;
                lock (scheduleLock) {
                    if (item.Period.HasValue && !item.IsCanceled) {
                        UpdateScheduletedItemPeriod (item);
                        item.NextRunTime = nextRunTime + item.Period.Value;
                        item.Status = ScheduleItemStatus.Scheduled;
                    } else {
                        MarkCompletedAndRemoveFromSchedule (item);
                        completed = true;
                    }
                }

                scheduleChanged.Set ();

                if (completed) {
                    Logger.Trace ("Firing ItemCompleted for group {0}", item.GroupID);
                    OnItemCompleted (item);
                }
            }
        }

        /// <summary>
        /// Must be called under scheduleLock. It counts Queued and InProcess items against the
        /// limit.
        /// </summary>
        private bool CanProcessItems () {
            return schedule.Count (item => item.Status.IsOneOf (ScheduleItemStatus.Queued, ScheduleItemStatus.InProcess)) < maxRunningTasks;
        }

        private ScheduleItem GetNextItem () {
            // OrderBy is stable, so items due at the same time run in the order they were added.
            return schedule.Where (item => item.Status == ScheduleItemStatus.Scheduled).OrderBy (item => item.NextRunTime).FirstOrDefault ();
        }

        /// <summary>
        /// Handlers run on the calling thread, which is a pool thread after a run or the canceling
        /// thread otherwise.
        /// </summary>
        private void OnItemCompleted (ScheduleItem item) {
            // The event is raised before itemCompleted is set, and the flag is set after the
            // handlers return. A waiter in InternalStopTasks therefore resumes only after the
            // handlers finish.
            item.RaiseCompletedEvent ();

            // Set to signal items were completed during service stop
            itemCompleted.Set ();
        }
        #endregion

        #region Nested Types
        /// <summary>
        /// Per-task schedule state. The scheduler changes Status and NextRunTime under
        /// scheduleLock, and other threads read them without the lock through volatile fields and
        /// AtomicTimeSpan.
        /// </summary>
        private class ScheduleItem : IScheduleItem, ICancelable {
            #region Fields
            private readonly AtomicTimeSpan nextRunTime;
            private volatile ScheduleItemStatus status;
            private volatile bool isCanceled;
            private volatile bool hasRaisedCompletedEvent;
            #endregion
            
            #region Constructors
            public ScheduleItem (ITask task, Guid groupID, TimeSpan nextRunTime, TimeSpan? period, double? periodMultiplier, TimeSpan? maxPeriod) {
                Guard.NotNull (task, "task");
                // Rejecting a multiplier below 1 keeps the period from shrinking between runs.
                Guard.Requires (!periodMultiplier.HasValue || periodMultiplier.Value >= 1, "periodMultiplier", "!periodMultiplier.HasValue || periodMultiplier.Value >= 1d");

                Task = task;
                GroupID = groupID;
                MaxPeriod = maxPeriod;
                PeriodMultiplier = periodMultiplier;
                this.nextRunTime = new AtomicTimeSpan (nextRunTime);
                Period = period;
            }
            #endregion

            #region Event Handlers
            public event EventHandler<ScheduleItemCompletedEventArgs> Completed;
            #endregion
            
            #region Public Properties
            public Guid GroupID {
                get;
                private set;
            }
            
            public bool IsCanceled {
                get { return isCanceled; }
            }

            public bool HasRaisedCompletedEvent {
                get { return hasRaisedCompletedEvent; }
            }

            public TimeSpan NextRunTime {
                get { return nextRunTime.Value; }
                set { nextRunTime.Value = value; }
            }
            
            public TimeSpan? Period {
                get;
                set;
            }

            public double? PeriodMultiplier {
                get;
                private set;
            }
            
            public TimeSpan? MaxPeriod {
                get;
                private set;
            }
            
            public ScheduleItemStatus Status {
                get { return status; }
                set { status = value; }
            }
            
            public ITask Task {
                get;
                private set;
            }
            #endregion
            
            #region Public Methods
            /// <summary>
            /// Signals the task's token and marks the item canceled. A task that is already running
            /// continues until it notices the token.
            /// </summary>
            public void Cancel () {
                Task.Cancel ();
                isCanceled = true;
            }

            public void RaiseCompletedEvent () {
                this.RaiseEvent (Completed, new ScheduleItemCompletedEventArgs (this));
                hasRaisedCompletedEvent = true;
            }
            
            public override string ToString () {
                return new System.Text.StringBuilder ()
                    .AppendFormat ("Task = {0}, ", Task)
                        .AppendFormat ("GroupID = {0}, ", GroupID)
                        .AppendFormat ("Status = {0}, ", Status)
                        .AppendFormat ("NextRunTime = {0}, ", NextRunTime)
                        .AppendFormat ("Period = {0}", Period)
                        .ToString ();
            }
            #endregion
        }
        #endregion
    }
}
