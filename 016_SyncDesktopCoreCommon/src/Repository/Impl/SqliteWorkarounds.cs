/*
 * Helpers over Mono.Data.Sqlite. Both adapters read a SqliteException's error code through it to
 * detect a corrupted database.
 */
using Mono.Data.Sqlite;

namespace Sync.Desktop.Core.Common.Repository.Impl
{
	static class SqliteWorkarounds
	{
		#region SQLite error codes is protected in Mono.Data

		public static SQLiteErrorCode GetSQLiteErrorCode(SqliteException exception)
		{
			return exception.ErrorCode;
		}

		#endregion

		#region SQLite connections are not disposing in Mono.Data

		public static void ReleaseAllConnectionHandles()
		{
		}

		#endregion
	}
}
