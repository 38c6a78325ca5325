using System.Data;
using System.Data.Common;
using Sync.Common.Contracts;

namespace Sync.Desktop.Core.Common.Repository.Impl
{
    /// <summary>
    /// Adapter class for IDbCommand.
    /// </summary>
    internal sealed class DbCommandAdapter : IDbCommand
    {
        private readonly IDbCommand dbCommand;

        private readonly IDbCommandExecutionListener dbCommandExecutionListener;

        /// <summary>
        /// Initializes new DbCommandAdapter instance.
        /// </summary>
        /// <param name="dbCommand">The origin db command.</param>
        /// <param name="dbCommandExecutionListener">Db command execution listener.</param>
        public DbCommandAdapter(IDbCommand dbCommand, IDbCommandExecutionListener dbCommandExecutionListener)
        {
            Guard.NotNull(dbCommand, "dbCommand");
            Guard.NotNull(dbCommandExecutionListener, "dbCommandExecutionListener");

            this.dbCommand = dbCommand;
            this.dbCommandExecutionListener = dbCommandExecutionListener;
        }

        /// <summary>
        /// Gets or sets connection.
        /// </summary>
        public IDbConnection Connection
        {
            get
            {
                return dbCommand.Connection;
            }

            set
            {
                dbCommand.Connection = value;
            }
        }

        /// <summary>
        /// Gets or sets the db transaction instance.
        /// </summary>
        public IDbTransaction Transaction
        {
            get
            {
                return dbCommand.Transaction;
            }

            set
            {
                dbCommand.Transaction = value;
            }
        }

        /// <summary>
        /// Gets or sets the text command to run against the data source.
        /// </summary>
        public string CommandText
        {
            get
            {
                return dbCommand.CommandText;
            }

            set
            {
                dbCommand.CommandText = value;
            }
        }

        /// <summary>
        /// Gets or sets the wait time before terminating the attempt to execute a command.
        /// </summary>
        public int CommandTimeout
        {
            get
            {
                return dbCommand.CommandTimeout;
            }

            set
            {
                dbCommand.CommandTimeout = value;
            }
        }

        /// <summary>
        /// Gets or sets the command type.
        /// </summary>
        public CommandType CommandType
        {
            get
            {
                return dbCommand.CommandType;
            }

            set
            {
                dbCommand.CommandType = value;
            }
        }

        /// <summary>
        /// Gets the parameter collection.
        /// </summary>
        public IDataParameterCollection Parameters
        {
            get { return dbCommand.Parameters; }
        }

        /// <summary>
        /// Gets or sets a value that specifies how the <see cref="IDataAdapter.Update" /> method uses the
        /// current row of a <see cref="DataTable" />.
        /// </summary>
        public UpdateRowSource UpdatedRowSource
        {
            get
            {
                return dbCommand.UpdatedRowSource;
            }

            set
            {
                dbCommand.UpdatedRowSource = value;
            }
        }

        /// <summary>
        /// Performs releasing procedure.
        /// </summary>
        public void Dispose()
        {
            dbCommand.Dispose();
        }

        /// <summary>
        /// Prepares command.
        /// </summary>
        public void Prepare()
        {
            dbCommand.Prepare();
        }

        /// <summary>
        /// Cancels command.
        /// </summary>
        public void Cancel()
        {
            dbCommand.Cancel();
        }

        /// <summary>
        /// Create parameter instance.
        /// </summary>
        /// <returns>An instance of <see> <cref>IDbDataParameter</cref> </see>.</returns>
        public IDbDataParameter CreateParameter()
        {
            return dbCommand.CreateParameter();
        }

        /// <summary>
        /// Performs query execution without output.
        /// </summary>
        /// <returns>The count of row affected.</returns>
        public int ExecuteNonQuery()
        {
            try
            {
                var result = dbCommand.ExecuteNonQuery();
                dbCommandExecutionListener.NotifyExecuteCompleted(DbCommandExecutionResult.Success(this));
                return result;
            }
            catch (DbException ex)
            {
                dbCommandExecutionListener.NotifyExecuteCompleted(DbCommandExecutionResult.Fail(this, ex));
                throw;
            }
        }

        /// <summary>
        /// Executes query.
        /// </summary>
        /// <returns>An instance of <see> <cref>IDataReader</cref> </see> as result of execute invocation.</returns>
        public IDataReader ExecuteReader()
        {
            try
            {
                var result = dbCommand.ExecuteReader();
                dbCommandExecutionListener.NotifyExecuteCompleted(DbCommandExecutionResult.Success(this));
                return result;
            }
            catch (DbException ex)
            {
                dbCommandExecutionListener.NotifyExecuteCompleted(DbCommandExecutionResult.Fail(this, ex));
                throw;
            }
        }

        /// <summary>
        /// Performs query execution.
        /// </summary>
        /// <param name="behavior">The command behavior.</param>
        /// <returns>The return query result.</returns>
        public IDataReader ExecuteReader(CommandBehavior behavior)
        {
            try
            {
                var result = dbCommand.ExecuteReader(behavior);
                dbCommandExecutionListener.NotifyExecuteCompleted(DbCommandExecutionResult.Success(this));
                return result;
            }
            catch (DbException ex)
            {
                dbCommandExecutionListener.NotifyExecuteCompleted(DbCommandExecutionResult.Fail(this, ex));
                throw;
            }
        }

        /// <summary>
        /// Performs query execution with object return.
        /// </summary>
        /// <returns>The scalar instance.</returns>
        public object ExecuteScalar()
        {
            try
            {
                var result = dbCommand.ExecuteScalar();
                dbCommandExecutionListener.NotifyExecuteCompleted(DbCommandExecutionResult.Success(this));
                return result;
            }
            catch (DbException ex)
            {
                dbCommandExecutionListener.NotifyExecuteCompleted(DbCommandExecutionResult.Fail(this, ex));
                throw;
            }
        }
    }
}
