/*
 * Starts a new transaction and hands it back as an ITransactionAdapter.
 */
namespace Sync.Desktop.Core.Common.Repository.Impl
{
    public interface IDbTransactionFactory
    {
        ITransactionAdapter CreateTransaction();
    }
}
