/*
 * Wraps one connection for a unit of database work and hands out commands, transactions and
 * insert-or-replace builders on it. Dispose closes the connection only when the context owns it. A
 * context built on a shared or transaction connection therefore leaves that connection open for
 * its other users.
 */
using System;
using System.Data;
using Sync.Common.Contracts;

namespace Sync.Desktop.Core.Common.Repository.Impl
{
	public class DbContext : IDisposable
	{
		#region Fields

		/// <summary>
		/// False when the connection belongs to a transaction or is shared, so Dispose must not
		/// close it.
		/// </summary>
		private readonly bool ownsConnection;
		private IDbConnection connection;

		#endregion

		#region Constructors

		internal DbContext( IDbConnection connection, bool ownsConnection )
		{
			Guard.NotNull( connection, "connection" );

			this.connection = connection;
			this.ownsConnection = ownsConnection;
		}

		#endregion

		#region Public methods

		public IDbTransaction BeginTransaction()
		{
			return connection.BeginTransaction();
		}

		public void Dispose()
		{
			if ( ownsConnection )
				connection.Dispose();

			// Cleared even when the connection is not owned, so this context cannot reach the
			// connection after Dispose.
			connection = null;
		}

		public IDbCommand GetCommand( string text = null )
		{
			var result = connection.CreateCommand();

			if ( text != null )
				result.CommandText = text;

			return result;
		}

		public DbInsertOrReplaceCommand GetInsertOrReplaceCommand( string tableName, bool replace = true )
		{
			Guard.NotNullOrEmpty( tableName, "tableName" );

			return new DbInsertOrReplaceCommand( tableName, connection, replace );
		}

		public int GetUserSchemaVersion()
		{
			using ( var command = connection.CreateCommand() )
			{
				command.CommandText = "PRAGMA user_version";
				return ( int )( ( long )command.ExecuteScalar() );
			}
		}

		public void SetUserSchemaVersion( int version )
		{
			using ( var command = connection.CreateCommand() )
			{
				command.CommandText = "PRAGMA user_version = " + version;
				command.ExecuteNonQuery();
			}
		}

		#endregion
	}
}
