/*
 * Collects column names and their values as parameters on one command. Execute then builds and
 * runs a single INSERT, or INSERT OR REPLACE, into the given table.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Sync.Common.Contracts;
using System.Linq;

namespace Sync.Desktop.Core.Common.Repository.Impl
{
	public class DbInsertOrReplaceCommand : IDisposable
	{
		#region Fields

		private readonly IDbCommand command;
		private readonly bool replace;
		private readonly string tableName;
		/// <summary>
		/// Kept in AddColumn order, and Execute uses it both for the column list and for the
		/// matching list of @-prefixed parameter names.
		/// </summary>
		private readonly List<string> columnNames = new List<string>();

		#endregion

		#region Constructors

		public DbInsertOrReplaceCommand( string tableName, IDbConnection connection, bool replace )
		{
			Guard.NotNullOrEmpty( tableName, "tableName" );
			Guard.NotNull( connection, "connection" );

			this.tableName = tableName;
			this.replace = replace;

			command = connection.CreateCommand();
		}

		#endregion

		#region Public methods

		public DbInsertOrReplaceCommand AddColumn( string columnName, object value )
		{
			// Each column becomes a parameter of the same name, so SetParameterValue stores a
			// DateTime value as ticks.
			command.AddParameter( columnName, value );
			columnNames.Add( columnName );

			return this;
		}

		public void Dispose()
		{
			command.Dispose();
		}

		public void Execute()
		{
			var function = replace ? "INSERT OR REPLACE" : "INSERT";
			// For columns Id and Name on table T with replace set, this yields INSERT OR REPLACE
			// INTO T (Id,Name) VALUES (@Id,@Name).
			command.CommandText = string.Format(
				"{0} INTO {1} ({2}) VALUES ({3})",
				function,
				tableName,
				string.Join( ",", columnNames ),
				string.Join( ",", columnNames.Select( name => "@" + name ) )
				);
			command.ExecuteNonQuery();
		}

		#endregion
	}
}
