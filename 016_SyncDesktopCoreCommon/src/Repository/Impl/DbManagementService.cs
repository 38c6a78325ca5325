using System;
using System.Data;
using System.IO;
using Sync.Common.Contracts;

namespace Sync.Desktop.Core.Common.Repository.Impl
{
    /// <summary>
    /// Data store base class.
    /// </summary>
    public sealed class DbManagementService : IDbManagementService
    {
        private const string IntegrityCheckOk = "ok";

        private readonly string dataFolderPath;

        /// <summary>
        /// Initializes a new instance of the <see cref="DbManagementService" /> class.
        /// </summary>
        /// <param name="dataFolderPath">The path to data folder.</param>
        public DbManagementService(string dataFolderPath)
        {
            Guard.NotNullOrEmpty(dataFolderPath, "dataFolderPath");

            this.dataFolderPath = dataFolderPath;
        }

        /// <summary>
        /// Deletes database at a specified path.
        /// </summary>
        /// <param name="dbPath">The full database path.</param>
        /// <returns>True if a database is deleted; otherwise false.</returns>
        public static bool DeleteDatabase(string dbPath)
        {
            Guard.NotNullOrEmpty(dbPath, "dbPath");

            if (File.Exists(dbPath))
            {
                File.Delete(dbPath);
                DropJournalIfExist(dbPath);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Creates database in data folder if it doesn't already exist.
        /// </summary>
        /// <param name="dbName">The name of the database to create (without extension).</param>
        public void CreateDatabase(string dbName)
        {
            DbConnectionFactory connectionFactory = new DbConnectionFactory();
            connectionFactory.Initialize(dataFolderPath);
            IDbConnection connection = connectionFactory.GetConnection(dbName, false);

            try
            {
                connection.Open();
            }
            finally
            {
                if (connection != null)
                {
                    connection.Close();
                }
            }
        }

        /// <summary>
        /// Drops specified database.
        /// </summary>
        /// <param name="dbName">Database name.</param>
        public void DropDatabase(string dbName)
        {
            Guard.NotNullOrEmpty(dbName, "dbName");

            string dbPath = Path.Combine(dataFolderPath, dbName + ".db");

            DeleteDatabase(dbPath);
        }

        /// <summary>
        /// Performs quick database integrity check.
        /// </summary>
        /// <param name="dbName">The target database name without path and extension.</param>
        /// <returns>True if the integrity check fails; otherwise false.</returns>
        public bool QuickIntegrityCheck(string dbName)
        {
            // We can safely ignore integrity check in case database folder is absent.
            if (!Directory.Exists(dataFolderPath))
            {
                return false;
            }

            DbConnectionFactory connectionFactory = new DbConnectionFactory();
            connectionFactory.Initialize(dataFolderPath);
            IDbConnection connection = connectionFactory.GetConnection(dbName, openConnection: false);

            try
            {
                connection.Open();

                string result = ExecuteQuickIntegrityCheckCommand(connection);

                bool isIntegrityCheckFailed  = !string.Equals(result, IntegrityCheckOk, StringComparison.OrdinalIgnoreCase);

                return isIntegrityCheckFailed;
            }
            finally
            {
                if (connection != null)
                {
                    connection.Close();
                }
            }
        }

        /// <summary>
        /// Executes quick integrity check command for a specified database connection.
        /// </summary>
        /// <param name="connection">The database connection.</param>
        /// <returns>Integrity check result.</returns>
        private static string ExecuteQuickIntegrityCheckCommand(IDbConnection connection)
        {
            using (IDbCommand command = connection.CreateCommand())
            {
                command.CommandType = CommandType.Text;
                command.CommandText = "PRAGMA quick_check;";

                using (var reader = command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        return reader[0].ToString();
                    }
                }
            }

            return null;
        }

        private static bool DropJournalIfExist(string dbPath)
        {
            string databaseFolderPath = Path.GetDirectoryName(dbPath);
            string journalFile = string.Format("{0}.db-journal", Path.GetFileNameWithoutExtension(dbPath)); // journal is always .db-journal
            string journalFilePath = Path.Combine(databaseFolderPath, journalFile);

            if (File.Exists(journalFilePath))
            {
                File.Delete(journalFilePath);
                return true;
            }

            return false;
        }
    }
}
