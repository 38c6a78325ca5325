using System.Data;
using Sync.Common.Contracts;

namespace Sync.Desktop.Core.Common.Repository.Impl
{
    /// <summary>
    /// Adapter class for IDbConnection.
    /// </summary>
    internal sealed class DbConnectionAdapter : IDbConnection
    {
        private readonly IDbConnection dbConnection;

        private readonly IDbCommandExecutionListener dbCommandExecutionListener;

        /// <summary>
        /// Initializes a new instance of the <see> <cref>DbConnectionAdapter</cref> </see> class.
        /// </summary>
        /// <param name="dbConnection">Origin db connection.</param>
        /// <param name="dbCommandExecutionListener">DB command execution listener.</param>
        public DbConnectionAdapter(IDbConnection dbConnection, IDbCommandExecutionListener dbCommandExecutionListener)
        {
            Guard.NotNull(dbConnection, "dbConnection");
            Guard.NotNull(dbCommandExecutionListener, "dbCommandExecutionListener");

            this.dbConnection = dbConnection;
            this.dbCommandExecutionListener = dbCommandExecutionListener;
        }

        /// <summary>
        /// Gets or sets connection string.
        /// </summary>
        public string ConnectionString
        {
            get
            {
                return dbConnection.ConnectionString;
            }

            set
            {
                dbConnection.ConnectionString = value;
            }
        }

        /// <summary>
        /// Gets connection timeout.
        /// </summary>
        public int ConnectionTimeout
        {
            get { return dbConnection.ConnectionTimeout; }
        }

        /// <summary>
        /// Gets database name.
        /// </summary>
        public string Database
        {
            get { return dbConnection.Database; }
        }

        /// <summary>
        /// Gets current connection state (closed or open).
        /// </summary>
        public ConnectionState State
        {
            get { return dbConnection.State; }
        }

        /// <summary>
        /// Performs object disposing.
        /// </summary>
        public void Dispose()
        {
            dbConnection.Dispose();
        }

        /// <summary>
        /// Begins transaction.
        /// </summary>
        /// <returns>An instance of transaction object.</returns>
        public IDbTransaction BeginTransaction()
        {
            return dbConnection.BeginTransaction();
        }

        /// <summary>
        /// Begins transaction with a specified isolation level.
        /// </summary>
        /// <param name="il">Isolation level to use.</param>
        /// <returns>An instance of transaction object.</returns>
        public IDbTransaction BeginTransaction(IsolationLevel il)
        {
            return dbConnection.BeginTransaction(il);
        }

        /// <summary>
        /// Closes connection.
        /// </summary>
        public void Close()
        {
            dbConnection.Close();
        }

        /// <summary>
        /// Changes database name.
        /// </summary>
        /// <param name="databaseName">The database name.</param>
        public void ChangeDatabase(string databaseName)
        {
            dbConnection.ChangeDatabase(databaseName);
        }

        /// <summary>
        /// Creates db command instance.
        /// </summary>
        /// <returns>An instance of <see> <cref>IDbCommand</cref> </see> class.</returns>
        public IDbCommand CreateCommand()
        {
            return new DbCommandAdapter(dbConnection.CreateCommand(), dbCommandExecutionListener);
        }

        /// <summary>
        /// Opens connection to database.
        /// </summary>
        public void Open()
        {
            dbConnection.Open();
        }
    }
}
