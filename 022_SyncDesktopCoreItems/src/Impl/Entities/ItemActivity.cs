/*
 * Tracks one run of an item activity on a TimeSpan timeline. The constructor and Restart put it in
 * Running with a start time, and Fail records an end time. A failed run may restart only once the
 * retry delay after its end time has passed, while Completed or Cancelled runs may restart at
 * once.
 */
using System;
using Sync.Common.Contracts;
using Sync.Desktop.Core.Items.Activities;

namespace Sync.Desktop.Core.Items.Impl.Entities
{
    internal class ItemActivity
    {
        public ItemActivity(ItemActivityType type, TimeSpan startTime)
        {
            // Times must be strictly positive, so a zero start time is rejected.
            Guard.Requires(startTime > TimeSpan.Zero, "startTime", "startTime > TimeSpan.Zero");

            Type = type;
            this.Start(startTime);
        }


        public ItemActivityType Type { get; private set; }
        public ItemActivityState State { get; private set; }
        public TimeSpan StartTime { get; private set; }
        public TimeSpan? EndTime { get; private set; }


        public void Fail(TimeSpan endTime)
        {
            Guard.Requires(endTime > TimeSpan.Zero, "endTime", "endTime > TimeSpan.Zero");

            // Only a running activity can fail, and its end time may not come before its start.
            if (State != ItemActivityState.Running)
            {
                throw new InvalidOperationException("Activity is not running.");
            }
            if (endTime < StartTime)
            {
                throw new ArgumentException("EndTime must be greater than or equal to StartTime.");
            }

            State = ItemActivityState.Failed;
            EndTime = endTime;
        }

        /// <summary>
        /// For example, after a failure with EndTime 10s and retryDelay 5s, a restartTime of 14s
        /// returns false and 15s returns true. A running activity returns false.
        /// </summary>
        public bool CanRestart(TimeSpan restartTime, TimeSpan retryDelay)
        {
            Guard.Requires(restartTime > TimeSpan.Zero, "restartTime", "restartTime > TimeSpan.Zero");
            Guard.Requires(retryDelay >= TimeSpan.Zero, "retryDelay", "retryDelay >= TimeSpan.Zero");

            return State == ItemActivityState.Completed
                   || State == ItemActivityState.Cancelled
                   || (State == ItemActivityState.Failed
                       && restartTime >= GetNextRetryTime(retryDelay));
        }

        public void Restart(TimeSpan restartTime, TimeSpan retryDelay)
        {
            Guard.Requires(restartTime > TimeSpan.Zero, "restartTime", "restartTime > TimeSpan.Zero");
            Guard.Requires(retryDelay >= TimeSpan.Zero, "retryDelay", "retryDelay >= TimeSpan.Zero");

            if (State == ItemActivityState.Running)
            {
                throw new InvalidOperationException("Activity is already running.");
            }
            // Any non-running state other than Failed restarts immediately, without a delay check.
            if (State == ItemActivityState.Failed
                && restartTime < GetNextRetryTime(retryDelay))
            {
                throw new ArgumentException("RestartTime must be greater than or equal to next retry time.");
            }

            Start(restartTime);
        }

        public override string ToString()
        {
            return string.Format("{0}: {1}, {2}: {3}, ", "Type", Type, "State", State)
                   + string.Format("{0}: {1}, {2}: {3}", "StartTime", StartTime, "EndTime", EndTime);
        }


        private void Start(TimeSpan restartTime)
        {
            State = ItemActivityState.Running;
            StartTime = restartTime;
            // The end time is cleared so that a new run does not carry over the previous run's
            // end.
            EndTime = null;
        }

        /// <summary>
        /// Throws when there is no end time; in Failed state Fail has set one, so the retry check
        /// in the methods above can rely on it.
        /// </summary>
        private TimeSpan GetNextRetryTime(TimeSpan retryDelay)
        {
            if (!EndTime.HasValue)
            {
                throw new InvalidOperationException("EndTime is not set.");
            }

            return EndTime.Value + retryDelay;
        }
    }
}
