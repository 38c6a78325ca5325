/*
 * Runs one batch of work for an item activity rule. The public Process() asks the subclass how
 * many items are available and returns 0 at once when that count is zero. Otherwise it passes the
 * count to the subclass's Process(int), writes trace lines before and after, and returns the
 * subclass's result. Subclasses get the time and item services, which the constructor checks for
 * null, and a retry delay of 30 seconds unless they override it.
 */
using System;
using NLog;
using Sync.Common.Contracts;
using Sync.Desktop.Core.Common.Time;

namespace Sync.Desktop.Core.Items.Activities
{
    public abstract class ActivityRule
    {
        #region Static Fields

        protected static readonly TimeSpan DefaultRetryDelay = TimeSpan.FromSeconds(30);
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        #endregion


        #region Abstract methods

        protected abstract int GetAvailableItemsCount();
        /// <summary>
        /// Receives the value from GetAvailableItemsCount as its limit. What it returns is passed
        /// straight back out of the public Process().
        /// </summary>
        protected abstract int Process(int maxItemCount);

        #endregion

        #region Constructor

        protected ActivityRule(ITimeService timeService, IItemManager itemManager)
        {
            Guard.NotNull(timeService, "timeService");
            Guard.NotNull(itemManager, "itemManager");

            TimeService = timeService;
            ItemManager = itemManager;
        }

        #endregion

        #region Protected Properties

        protected ITimeService TimeService { get; private set; }
        protected IItemManager ItemManager { get; private set; }

        #endregion

        #region Protected Virtual Properties

        protected virtual TimeSpan RetryDelay
        {
            get { return DefaultRetryDelay; }
        }

        #endregion

        #region Public methods

        public virtual int Process()
        {
            int availableItemsCount = GetAvailableItemsCount();
            // Only exactly zero skips the run, so idle runs write no trace output; any other
            // count, negative included, reaches Process(int).
            if (availableItemsCount == 0)
            {
                return 0;
            }

            if (Logger.IsTraceEnabled)
            {
                Logger.Trace("{0}: Starting", GetType().Name);
            }

            var affectedItemCount = Process(availableItemsCount);

            if (Logger.IsTraceEnabled)
            {
                Logger.Trace("{0}: Finished", GetType().Name);
            }

            return affectedItemCount;
        }

        #endregion
    }
}
