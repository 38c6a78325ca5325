/*
 * Internal callback that receives a DbCommandExecutionResult when a database command finishes
 * executing.
 */
namespace Sync.Desktop.Core.Common.Repository.Impl
{
    internal interface IDbCommandExecutionListener
    {
        void NotifyExecuteCompleted(DbCommandExecutionResult commandExecutionResult);
    }
}
