/*
 * Creates SQLite connections to databases stored as files named after the database with a .db
 * extension, all in one folder that Initialize sets once. GetConnection and GetConnectionString
 * throw until Initialize has run, and a second Initialize throws too.
 */
using System;
using System.Data;
using System.IO;
using Mono.Data.Sqlite;
using Sync.Common.Contracts;

namespace Sync.Desktop.Core.Common.Repository.Impl
{
	public class DbConnectionFactory : IDbConnectionFactory
	{
		#region Fields

		/// <summary>
		/// Null until Initialize runs, and not changed after that.
		/// </summary>
		private string dbFolderPath;

		#endregion

		#region IDbConnectionFactory

		public IDbConnection GetConnection( string dbName, bool openConnection = true )
		{
			Guard.NotNullOrEmpty( dbName, "dbName" );

			// The wrapper turns a corruption error raised while opening into a
			// DbCorruptedException.
			var result = new SqliteDbConnectionAdapter( GetConnectionString( dbName ) );
			// With openConnection set to false the caller gets a closed connection and has to open
			// it.
			if ( openConnection )
				result.Open();

			return result;
		}

		public string GetConnectionString( string dbName )
		{
			Guard.NotNullOrEmpty( dbName, "dbName" );

			if ( string.IsNullOrEmpty( dbFolderPath ) )
				throw new InvalidOperationException( "DbConnectionFactory has not been initialized." );

			var dbFilePath = Path.Combine( dbFolderPath, dbName + ".db" );
			// With FailIfMissing false, SQLite creates the file on first open instead of failing.
			// Persist journal mode and Full synchronous mode set how SQLite journals and flushes
			// each write.
			var builder = new SqliteConnectionStringBuilder
			{
				DataSource = dbFilePath,
				FailIfMissing = false,
				Version = 3,
				JournalMode = SQLiteJournalModeEnum.Persist,
				SyncMode = SynchronizationModes.Full
			};

			return builder.ConnectionString;
		}

		public void Initialize( string repositoryFolderPath )
		{
			Guard.NotNullOrEmpty( repositoryFolderPath, "repositoryFolderPath" );

			if ( dbFolderPath != null )
				throw new InvalidOperationException( "DbConnectionFactory has already been initialized." );

			dbFolderPath = repositoryFolderPath;
			// Creates the folder and any missing parent folders; an existing folder is left as it
			// is.
			Directory.CreateDirectory( dbFolderPath );
		}

		#endregion
	}
}
