/*
 * Hands out connections and connection strings by database name, opening each connection unless
 * told not to; Initialize takes the repository folder path.
 */
using System.Data;

namespace Sync.Desktop.Core.Common.Repository
{
    public interface IDbConnectionFactory
    {
        IDbConnection GetConnection(string dbName, bool openConnection = true);

        string GetConnectionString(string dbName);

        void Initialize(string repositoryFolderPath);
    }
}
