/*
 * Extension methods that map a LockMode onto the matching enter, exit or held-check call of
 * ReaderWriterLockSlim, plus a disposable wrapper so a lock taken with EnterDisposableLock is
 * released at the end of a using block. Every switch covers Read, UpgradeableRead and Write and
 * throws ArgumentOutOfRangeException for any other value. ReaderWriterLockSlim has thread
 * affinity, so exiting, including through Dispose, must happen on the thread that entered.
 */
using System;
using System.Threading;
using Sync.Common.Contracts;


namespace Sync.Desktop.Core.Common.Threading
{
    public static class ReaderWriterLockSlimExtensions
    {
        #region Nested classes

        /// <summary>
        /// Remembers the lock and mode so Dispose exits exactly what EnterDisposableLock entered.
        /// </summary>
        private class ExitOnDisposeLockWrapper : IDisposable
        {
            private readonly LockMode lockMode;
            private ReaderWriterLockSlim rwLock;

            public ExitOnDisposeLockWrapper(ReaderWriterLockSlim rwLock, LockMode lockMode)
            {
                this.rwLock = rwLock;
                this.lockMode = lockMode;
            }

            #region IDisposable implementation

            void IDisposable.Dispose()
            {
                // Clearing rwLock after the first exit makes extra Dispose calls do nothing
                // instead of exiting the lock twice.
                if (rwLock != null)
                {
                    rwLock.ExitLock(lockMode);
                    rwLock = null;
                }
            }

            #endregion
        }
        #endregion

        public static IDisposable EnterDisposableLock(this ReaderWriterLockSlim rwLock, LockMode lockMode)
        {
            Guard.NotNull(rwLock, "rwLock");

            // The lock is entered before the wrapper is created, so if entering throws no wrapper
            // exists and nothing will try to exit.
            rwLock.EnterLock(lockMode);
            return new ExitOnDisposeLockWrapper(rwLock, lockMode);
        }

        public static void EnterLock(this ReaderWriterLockSlim rwLock, LockMode lockMode)
        {
            Guard.NotNull(rwLock, "rwLock");

            switch (lockMode)
            {
                case LockMode.Read:
                    rwLock.EnterReadLock();
                    break;
                case LockMode.UpgradeableRead:
                    rwLock.EnterUpgradeableReadLock();
                    break;
                case LockMode.Write:
                    rwLock.EnterWriteLock();
                    break;
                default:
                    throw new ArgumentOutOfRangeException("lockMode");
            }
        }

        /// <summary>
        /// Must be called with the same mode that was entered; exiting a mode not held makes
        /// ReaderWriterLockSlim throw.
        /// </summary>
        public static void ExitLock(this ReaderWriterLockSlim rwLock, LockMode lockMode)
        {
            Guard.NotNull(rwLock, "rwLock");

            switch (lockMode)
            {
                case LockMode.Read:
                    rwLock.ExitReadLock();
                    break;
                case LockMode.UpgradeableRead:
                    rwLock.ExitUpgradeableReadLock();
                    break;
                case LockMode.Write:
                    rwLock.ExitWriteLock();
                    break;
                default:
                    throw new ArgumentOutOfRangeException("lockMode");
            }
        }

        /// <summary>
        /// Reports only whether the calling thread holds the lock in that mode, not whether any
        /// thread does.
        /// </summary>
        public static bool IsLockHeld(this ReaderWriterLockSlim rwLock, LockMode lockMode)
        {
            Guard.NotNull(rwLock, "rwLock");

            switch (lockMode)
            {
                case LockMode.Read:
                    return rwLock.IsReadLockHeld;
                case LockMode.UpgradeableRead:
                    return rwLock.IsUpgradeableReadLockHeld;
                case LockMode.Write:
                    return rwLock.IsWriteLockHeld;
                default:
                    throw new ArgumentOutOfRangeException("lockMode");
            }
        }
    }
}
