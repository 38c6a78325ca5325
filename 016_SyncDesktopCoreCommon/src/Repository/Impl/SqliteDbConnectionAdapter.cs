/*
 * Wraps a Mono SqliteConnection as an IDbConnection. Commands it creates are
 * SqliteDbCommandAdapter wrappers, and a corruption error while opening becomes a
 * DbCorruptedException with the original as its inner exception. Other members pass straight
 * through, and Dispose disposes the underlying connection.
 */
using System.Data;
using Mono.Data.Sqlite;


namespace Sync.Desktop.Core.Common.Repository.Impl
{
	public sealed class SqliteDbConnectionAdapter : IDbConnection
	{
		#region Fields

		private readonly SqliteConnection connection;

		#endregion

		#region Constructors

		/// <summary>
		/// DbConnectionFactory uses this constructor with the string it builds.
		/// </summary>
		public SqliteDbConnectionAdapter( string connectionString )
			: this( new SqliteConnection( connectionString ) )
		{
		}

		public SqliteDbConnectionAdapter( SqliteConnection connection )
		{
			this.connection = connection;
		}

		#endregion

		#region IDbConnection

		public string ConnectionString
		{
			get { return connection.ConnectionString; }
			set { connection.ConnectionString = value; }
		}

		public int ConnectionTimeout
		{
			get { return connection.ConnectionTimeout; }
		}

		public string Database
		{
			get { return connection.Database; }
		}

		public ConnectionState State
		{
			get { return connection.State; }
		}

		public void Dispose()
		{
			connection.Dispose();
		}

		public IDbTransaction BeginTransaction()
		{
			return connection.BeginTransaction();
		}

		public IDbTransaction BeginTransaction( IsolationLevel il )
		{
			return connection.BeginTransaction( il );
		}

		public void Close()
		{
			connection.Close();
		}

		public void ChangeDatabase( string databaseName )
		{
			connection.ChangeDatabase( databaseName );
		}

		public IDbCommand CreateCommand()
		{
			// Wrapping here means corruption errors raised while commands execute are translated
			// as well.
			return new SqliteDbCommandAdapter( connection.CreateCommand() );
		}

		public void Open()
		{
			try
			{
				connection.Open();
			}
			catch ( SqliteException e )
			{
				ProcessSqliteException( e );
				// Only SQLite errors other than corruption reach this rethrow.
				throw;
			}
		}

		#endregion

		#region Private methods

		private static void ProcessSqliteException( SqliteException ex )
		{
			if (SqliteWorkarounds.GetSQLiteErrorCode(ex) == SQLiteErrorCode.Corrupt)
				throw new DbCorruptedException( "Connection cannot be opened: Database corrupted.", ex );
		}

		#endregion
	}
}
