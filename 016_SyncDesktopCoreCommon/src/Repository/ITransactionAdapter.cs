/*
 * Wraps a transaction with Commit and Rollback, and is disposable, so it fits in using blocks.
 */
using System;

namespace Sync.Desktop.Core.Common.Repository
{
    public interface ITransactionAdapter : IDisposable
    {
        void Commit();

        void Rollback();
    }
}
