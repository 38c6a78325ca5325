/*
 * Base for schema updates to NotificationEvents. Initialize stores the context, and Execute checks
 * that it was set, throwing InvalidOperationException otherwise, before running the subclass's
 * DoExecute against Context.
 */
using Sync.Common.Contracts;
using Sync.Desktop.Core.Common.Repository.Impl;

namespace Sync.Desktop.Core.Notification.Impl.Repository.Schema
{
    public abstract class NotificationEventsSchemaUpdate
    {
        protected DbContext Context { get; private set; }

        public void Initialize(DbContext context)
        {
            Guard.NotNull(context, "context");

            Context = context;
        }

        public void Execute()
        {
            EnsureInitialized();

            DoExecute();
        }

        private void EnsureInitialized()
        {
            if (Context == null)
            {
                throw new System.InvalidOperationException();
            }
        }

        protected abstract void DoExecute();
    }
}
