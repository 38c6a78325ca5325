/*
 * Wraps a Mono SqliteCommand as an IDbCommand and passes each member straight through, except the
 * execute methods. Those turn a SQLite corruption error into a DbCorruptedException and rethrow
 * any other SqliteException unchanged. SqliteDbConnectionAdapter.CreateCommand returns these
 * wrappers, so commands created on that adapter get this translation.
 */
using System.Data;
using Mono.Data.Sqlite;
using Sync.Desktop.Core.Common.Repository.Impl;

namespace Sync.Desktop.Core.Common.Repository.Impl
{
	public class SqliteDbCommandAdapter : IDbCommand
	{
		#region Fields

		private readonly SqliteCommand dbCommand;

		#endregion

		#region Constructors

		public SqliteDbCommandAdapter( SqliteCommand dbCommand )
		{
			this.dbCommand = dbCommand;
		}

		#endregion

		#region IDbCommand

		public IDbConnection Connection
		{
			get { return dbCommand.Connection; }
			// The setter goes through the IDbCommand interface so that it accepts an
			// IDbConnection. The getter returns the underlying SQLite connection, not an adapter.
			set { ( ( IDbCommand )dbCommand ).Connection = value; }
		}

		public IDbTransaction Transaction
		{
			get { return dbCommand.Transaction; }
			// Like Connection, the getter returns the underlying SQLite transaction.
			set { ( ( IDbCommand )dbCommand ).Transaction = value; }
		}

		public string CommandText
		{
			get { return dbCommand.CommandText; }
			set { dbCommand.CommandText = value; }
		}

		public int CommandTimeout
		{
			get { return dbCommand.CommandTimeout; }
			set { dbCommand.CommandTimeout = value; }
		}

		public CommandType CommandType
		{
			get { return dbCommand.CommandType; }
			set { dbCommand.CommandType = value; }
		}

		public IDataParameterCollection Parameters
		{
			get { return dbCommand.Parameters; }
		}

		public UpdateRowSource UpdatedRowSource
		{
			get { return dbCommand.UpdatedRowSource; }
			set { dbCommand.UpdatedRowSource = value; }
		}

		public void Dispose()
		{
			dbCommand.Dispose();
		}

		public void Prepare()
		{
			dbCommand.Prepare();
		}

		public void Cancel()
		{
			dbCommand.Cancel();
		}

		public IDbDataParameter CreateParameter()
		{
			return dbCommand.CreateParameter();
		}

		public int ExecuteNonQuery()
		{
			try
			{
				return dbCommand.ExecuteNonQuery();
			}
			catch ( SqliteException ex )
			{
				ProcessSqliteException( ex );
				// Reached only for errors other than corruption, and rethrows the original
				// exception with its stack trace.
				throw;
			}
		}

		public IDataReader ExecuteReader()
		{
			try
			{
				return dbCommand.ExecuteReader();
			}
			catch ( SqliteException ex )
			{
				ProcessSqliteException( ex );
				throw;
			}
		}

		public IDataReader ExecuteReader( CommandBehavior behavior )
		{
			try
			{
				return dbCommand.ExecuteReader( behavior );
			}
			catch ( SqliteException ex )
			{
				ProcessSqliteException( ex );
				throw;
			}
		}

		public object ExecuteScalar()
		{
			try
			{
				return dbCommand.ExecuteScalar();
			}
			catch ( SqliteException ex )
			{
				ProcessSqliteException( ex );
				throw;
			}
		}

		#endregion

		#region Private methods

		/// <summary>
		/// Either throws the wrapping exception or returns, in which case the caller rethrows the
		/// original.
		/// </summary>
		private static void ProcessSqliteException( SqliteException ex )
		{
			if (SqliteWorkarounds.GetSQLiteErrorCode(ex) == SQLiteErrorCode.Corrupt)
				throw new DbCorruptedException( "Command execution failed: Database corrupted", ex );
		}

		#endregion
	}
}
