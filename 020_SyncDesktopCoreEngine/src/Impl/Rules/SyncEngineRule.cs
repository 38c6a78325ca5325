/*
 * Base for engine rules. The public Process asks the subclass for an item limit and returns 0
 * without work when it is zero. Otherwise it delegates to the protected Process, with trace
 * logging around it. ScheduleSyncTask queues a task and raises TaskCompleted once the rule's own
 * completion callback has run.
 */
using System;
using NLog;
using Sync.Common.Utils.Extensions;
using Sync.Desktop.Core.Engine.Impl.Tasks;

namespace Sync.Desktop.Core.Engine.Impl.Rules {
    public abstract class SyncEngineRule {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>Processes up to the given number of items</summary>
        /// <param name="context">Engine operating context</param>
        protected abstract int Process(ISyncEngineContext context, int maxItemCount);

        protected abstract int GetMaxItemCountToProcess(ISyncEngineContext context);

        public int Process(ISyncEngineContext context) {
            var maxItemCount = GetMaxItemCountToProcess(context);

            // Only exactly zero skips the rule; a negative limit is passed on to the protected
            // Process.
            if (maxItemCount == 0)
                return 0;

            if (Logger.IsTraceEnabled)
                Logger.Trace("{0}: Starting", GetType().Name);

            var processedItemCount = Process(context, maxItemCount);
            
            if (Logger.IsTraceEnabled)
                Logger.Trace("{0}: Finished", GetType().Name);
           
            return processedItemCount;
        }

        protected void ScheduleSyncTask(ISyncEngineContext context, ISyncTask syncTask, Action<ISyncTask> onTaskCompleted) {
            context.SyncTaskScheduler.AddTask(syncTask, task => {
                // The rule's callback runs first, so TaskCompleted listeners are told only after
                // that completion handling is done.
                onTaskCompleted(task);
                this.RaiseEvent(TaskCompleted);
            });
        }

        public event EventHandler TaskCompleted;
    }
}
