using System;
using System.Threading;
using Sync.Desktop.Core.Common.Threading;

namespace Sync.Desktop.Core.Items.Impl.Services
{
    /// <summary>
    /// The item manager's lock. Callers hold a read lock while they call the item manager's updates (which take their own
    /// lock on the same thread), so every mode is served by one re-entrant lock that serializes the threads.
    /// </summary>
    internal class LockManager
    {
        private readonly object syncRoot = new object();

        public void EnterLock(LockMode lockMode)
        {
            Monitor.Enter(syncRoot);
        }

        public void ExitLock(LockMode lockMode)
        {
            Monitor.Exit(syncRoot);
        }

        public IDisposable AcquireLock(LockMode lockMode)
        {
            EnterLock(lockMode);
            return new LockReleaser(this, lockMode);
        }

        private sealed class LockReleaser : IDisposable
        {
            private readonly LockMode lockMode;
            private LockManager lockManager;

            public LockReleaser(LockManager lockManager, LockMode lockMode)
            {
                this.lockManager = lockManager;
                this.lockMode = lockMode;
            }

            public void Dispose()
            {
                lockManager?.ExitLock(lockMode);
                lockManager = null;
            }
        }
    }
}
