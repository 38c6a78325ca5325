/*
 * Runs a repository command either on its own or inside a given transaction; the transaction
 * defaults to none.
 */
namespace Sync.Desktop.Core.Common.Repository
{
    public interface IRepositoryCommand
    {
        void Execute(ITransactionAdapter transaction = null);
    }
}
