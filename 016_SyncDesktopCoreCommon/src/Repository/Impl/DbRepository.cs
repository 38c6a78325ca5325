/*
 * Base for services that keep their data in one SQLite database. It opens connections through the
 * factory and wraps each in a DbContext. Before any context is returned, the schema is brought up
 * to date by running registered patches whose version is above the stored user_version. Subclasses
 * must call RegisterPatches before the first context is requested, and contexts are handed out
 * only while the service is starting or running. Start holds one context open until stop, and
 * CreateTransaction opens a separate shared connection for queued work. Failed command results
 * given to the listener interface go to OnCommandFailedException.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using NLog;
using Sync.Common.Contracts;
using Sync.Desktop.Core.Common.Services;
using Sync.Desktop.Core.Common.Services.Impl;
using Sync.Common.Utils.Extensions;
using Mono.Data.Sqlite;

namespace Sync.Desktop.Core.Common.Repository.Impl
{
	public abstract class DbRepository : Service, IDbCommandExecutionListener, IDbTransactionFactory
	{
		#region Nested types

		/// <summary>
		/// Pairs a schema version with the action that upgrades the database to that version.
		/// </summary>
		protected class Patch
		{
			#region Constructors

			public Patch( int version, Action< DbContext > action )
			{
				Version = version;
				Action = action;
			}

			#endregion

			#region Properties

			public Action< DbContext > Action { get; private set; }
			public int Version { get; private set; }

			#endregion
		}

		#endregion

		#region Fields

		private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
		private readonly IDbConnectionFactory dbConnectionFactory;
		private readonly string dbName;

		/// <summary>
		/// Sorted by version in RegisterPatches. It is null until then, and UpdateDbSchemaIfNeeded
		/// throws while it is null.
		/// </summary>
		private List< Patch > patchList;
		/// <summary>
		/// Set once the patches have been applied in this instance, so later contexts skip the
		/// version check. RegisterPatches resets it.
		/// </summary>
		private bool schemaUpdated;
		/// <summary>
		/// The context opened in DoStart and disposed in DoStop.
		/// </summary>
		private DbContext dblockingContext;
		/// <summary>
		/// Makes the factory's Initialize run only on the first connection, because the factory
		/// throws if it is initialized twice.
		/// </summary>
		private bool initialized;

		#endregion

		#region Constructors

		protected abstract string GetDataFolder();

		protected DbRepository( IDbConnectionFactory dbConnectionFactory, string dbName )
		{
			Guard.NotNull( dbConnectionFactory, "dbConnectionFactory" );
			Guard.NotNullOrEmpty( dbName, "dbName" );

			this.dbConnectionFactory = dbConnectionFactory;
			this.dbName = dbName;
		}

		#endregion

		#region Properties

		public string DbName
		{
			get { return dbName; }
		}

		#endregion

		#region Public methods

		public override string ToString()
		{
			return string.Format( "DbName: {0}, SchemaUpdated: {1}", dbName, schemaUpdated );
		}

		#endregion

		#region IDbTransactionFactory

		public ITransactionAdapter CreateTransaction()
		{
			// The context is built on a new shared connection that it does not own, so the
			// transaction adapter is what keeps that connection. GetContext also runs the schema
			// update on that connection before the transaction begins.
			return new DbTransactionAdapter( GetContext( null, true ).BeginTransaction() );
		}

		#endregion

		#region IDbCommandExecutionListener

		void IDbCommandExecutionListener.NotifyExecuteCompleted( DbCommandExecutionResult dbCommandExecutionResult )
		{
			if ( dbCommandExecutionResult.IsFailed )
				OnCommandFailedException( dbCommandExecutionResult.Command, dbCommandExecutionResult.Exception );
		}

		#endregion

		#region Protected methods

		protected virtual void OnConnectionFailedException( DbException exception )
		{
		}

		protected virtual void OnCommandFailedException( IDbCommand command, DbException exception )
		{
		}

		/// <summary>
		/// Picks the connection in one of three ways. With createNewSharedConnection set, it opens
		/// a new connection that the context does not own. With a DbTransactionAdapter, it uses
		/// that transaction's own connection. Otherwise it opens a new connection that the context
		/// owns and closes. Any other transaction type is treated like null.
		/// </summary>
		protected DbContext GetContext( ITransactionAdapter transaction = null, bool createNewSharedConnection = false )
		{
			EnsureRepositoryServiceIsStartingOrRunning();

			DbContext result;
			if ( createNewSharedConnection )
				result = new DbContext( OpenConnection(), false );
			else if ( transaction is DbTransactionAdapter )
				result = new DbContext( ( ( DbTransactionAdapter )transaction ).Connection, false );
			else
				result = new DbContext( OpenConnection(), true );

			try
			{
				// If the schema update fails, the context is disposed before the exception is
				// rethrown, so an owned connection is not left open.
				UpdateDbSchemaIfNeeded( result );
			}
			catch
			{
				result.Dispose();
				throw;
			}

			return result;
		}

		protected void EnsureRepositoryServiceIsStartingOrRunning()
		{
			if ( !Status.IsOneOf( ServiceStatus.Starting, ServiceStatus.Running ) )
				throw new InvalidOperationException( "Repository service is not running." );
		}

		protected void RegisterPatches( params Patch[] patches )
		{
			// Patches can be passed in any order and still run by ascending version; patches with
			// equal versions keep the order in which they were passed.
			patchList = patches.OrderBy( p => p.Version ).ToList();
			schemaUpdated = false;
		}

		protected void UpdateDbSchemaIfNeeded()
		{
			using ( var context = GetContext( null, false ) )
				UpdateDbSchemaIfNeeded( context );
		}

		protected void UpdateDbSchemaIfNeeded( DbContext context )
		{
			if ( schemaUpdated )
				return;

			if ( patchList == null )
				throw new InvalidOperationException( "No patches registered" );

			try
			{
				// All pending patches and the new user_version run in one transaction, so a
				// failure in any patch leaves the stored version as it was.
				using ( var transaction = context.BeginTransaction() )
				{
					var dbVersion = GetUserSchemaVersion( context );

					foreach ( var p in patchList )
					{
						// Example: a stored version of 2 with patches 1, 3 and 4 runs patch 3 and
						// then patch 4, and stores 4. A stored version of 4 runs no patch and
						// writes 4 again.
						if ( p.Version > dbVersion )
						{
							Logger.Info( "Updating db '{0}' to version {1}", dbName, p.Version );
							p.Action( context );
							dbVersion = p.Version;
						}
					}

					SetUserSchemaVersion( context, dbVersion );

					transaction.Commit();
				}
			}
			catch ( Exception ex )
			{
				// Any failure is wrapped together with the database name. schemaUpdated stays
				// false, so the next GetContext tries the update again.
				throw new DbSchemaUpdateFailedException( "'" + DbName + "' schema update failed", ex );
			}

			schemaUpdated = true;
		}

		/// <summary>
		/// Returns false only when the first row of integrity_check is something other than ok; an
		/// empty result counts as intact.
		/// </summary>
		protected bool CheckIntegrity( DbContext context )
		{
			using ( var command = context.GetCommand( "PRAGMA integrity_check;" ) )
			{
				using ( var r = command.ExecuteReader() )
				{
					if ( r.Read() )
						return r[ 0 ].ToString() == "ok";
					return true;
				}
			}
		}

		protected int GetUserSchemaVersion( DbContext context )
		{
			using ( var command = context.GetCommand( "PRAGMA user_version" ) )
				return ( int )( ( long )command.ExecuteScalar() );
		}

		protected void SetUserSchemaVersion( DbContext context, int version )
		{
			using ( var command = context.GetCommand( "PRAGMA user_version = " + version ) )
				command.ExecuteNonQuery();
		}

		#endregion

		#region Service methods

		protected override void DoStart()
		{
			// prevent Sqlite db from deletion -- keep current database opened till service stopped.
			base.DoStart();
			// Getting the context here also applies any pending schema patches during start.
			dblockingContext = GetContext( null, false );
		}

		protected override void DoStop()
		{
			// Null if DoStart did not get as far as obtaining a context.
			if ( dblockingContext != null )
				dblockingContext.Dispose();

			SqliteWorkarounds.ReleaseAllConnectionHandles();

			base.DoStop();
		}

		#endregion

		#region Private methods

		private IDbConnection OpenConnection()
		{
			if ( !initialized )
			{
				dbConnectionFactory.Initialize( GetDataFolder() );
				initialized = true;
			}

			try
			{
				// The adapter is given this repository as its execution listener. A DbException
				// raised while opening goes to OnConnectionFailedException first and is then
				// rethrown.
				return new DbConnectionAdapter( dbConnectionFactory.GetConnection( dbName ), this );
			}
			catch ( DbException ex )
			{
				OnConnectionFailedException( ex );
				throw;
			}
		}

		#endregion
	}
}
