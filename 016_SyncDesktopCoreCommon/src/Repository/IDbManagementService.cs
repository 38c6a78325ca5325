/*
 * Creates and drops databases by name, and runs a quick integrity check that returns a bool.
 */
namespace Sync.Desktop.Core.Common.Repository
{
    public interface IDbManagementService
    {
        void CreateDatabase(string dbName);

        void DropDatabase(string dbName);

        bool QuickIntegrityCheck(string dbName);
    }
}
