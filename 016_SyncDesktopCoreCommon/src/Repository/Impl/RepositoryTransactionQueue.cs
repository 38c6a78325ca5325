/*
 * Buffers groups of repository commands, each group one business transaction, and hands them out
 * as a batch that runs in a single database transaction. BeginTransactionProcessing takes a
 * snapshot of the queued groups and opens a transaction. The batch's CompleteTransaction commits
 * and removes exactly those groups, while disposing an unfinished batch rolls back and leaves them
 * queued. Only one batch can be in progress at a time. The queue and its counters change only
 * under one lock, so new groups can be enqueued while a batch runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using Sync.Common.Contracts;

namespace Sync.Desktop.Core.Common.Repository.Impl
{
	public class RepositoryTransactionQueue
	{
		#region Nested types

		public class TransactionalCommandBatch : IEnumerable< IRepositoryCommand >, IDisposable
		{
			#region Fields

			/// <summary>
			/// A snapshot of the groups queued when the batch began; groups enqueued later are not
			/// part of it.
			/// </summary>
			private readonly ICollection< IRepositoryCommand >[] commandSets;
			private readonly RepositoryTransactionQueue owner;
			/// <summary>
			/// Set only after the commit and the dequeue succeed, so Dispose rolls back whenever
			/// CompleteTransaction threw or was never called.
			/// </summary>
			private bool isCompleted;

			#endregion

			#region Constructors

			public TransactionalCommandBatch( RepositoryTransactionQueue owner, ICollection< IRepositoryCommand >[] commandSets )
			{
				this.owner = owner;
				this.commandSets = commandSets;
			}

			#endregion

			#region IEnumerable< IRepositoryCommand>

			public IEnumerator< IRepositoryCommand > GetEnumerator()
			{
				foreach ( var commandSet in commandSets )
					foreach ( var command in commandSet )
						yield return command;
			}

			System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
			{
				return GetEnumerator();
			}

			#endregion

			#region Public methods

			public void Execute()
			{
				// The owner's transaction is null whenever no batch processing is active.
				if ( owner.transaction == null )
					throw new InvalidOperationException( "Cannot execute command batch outside of business transaction scope" );

				// Groups run in queue order, and the commands inside a group run in collection
				// order.
				foreach ( var command in commandSets.SelectMany( commands => commands ) )
					command.Execute( owner.transaction );
			}

			public void CompleteTransaction()
			{
				owner.CompleteTransactionProcessing();
				isCompleted = true;
			}

			public void Dispose()
			{
				if ( !isCompleted )
					owner.AbortTransactionProcessing();
			}

			#endregion
		}

		#endregion

		#region Fields

		private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
		/// <summary>
		/// Each element holds one transaction's commands, in arrival order.
		/// </summary>
		private readonly Queue< ICollection< IRepositoryCommand > > queue = new Queue< ICollection< IRepositoryCommand > >();
		private readonly IDbTransactionFactory dbTransactionFactory;
		private readonly object locker = new object();
		private ITransactionAdapter transaction;

		/// <summary>
		/// Total number of commands across all queued groups; enqueue adds to it and the commit
		/// step subtracts from it.
		/// </summary>
		private int commandCount;

		private bool hasActiveTransactionProcessing;
		/// <summary>
		/// How many groups at the head of the queue belong to the active batch. Later enqueues go
		/// behind them, so CompleteTransactionProcessing dequeues exactly these groups.
		/// </summary>
		private int transactionInProcessCount;

		#endregion

		#region Constructors
		public RepositoryTransactionQueue( IDbTransactionFactory dbTransactionFactory, string repositoryName )
		{
			this.dbTransactionFactory = dbTransactionFactory;
			RepositoryName = repositoryName;
		}

		#endregion

		#region Properties

		public int TransactionCount
		{
			get { lock( locker ) return queue.Count; }
		}

		public int CommandCount
		{
			get { lock( locker ) return commandCount; }
		}

		public string RepositoryName { get; private set; }

		#endregion

		#region Public methods

		public void EnqueueTransaction( params IRepositoryCommand[] commands )
		{
			Guard.NotNullOrEmpty( commands, "commands" );

			lock( locker )
			{
				queue.Enqueue( commands );
				commandCount += commands.Length;
			}
		}

		public void EnqueueTransaction( ICollection< IRepositoryCommand > commands )
		{
			Guard.NotNullOrEmpty( commands, "commands" );

			lock( locker )
			{
				queue.Enqueue( commands );
				commandCount += commands.Count;
			}
		}

		public TransactionalCommandBatch BeginTransactionProcessing()
		{
			lock( locker )
			{
				if( hasActiveTransactionProcessing )
					throw new InvalidOperationException( "Transaction processing is already in progress." );

				// The transaction is created before the flag is set, so if creation throws, no
				// processing is marked active.
				transaction = dbTransactionFactory.CreateTransaction();
				hasActiveTransactionProcessing = true;
				// Example: with groups A and B queued, the batch holds A and B and this count is
				// 2. A group C enqueued during execution is still queued after the commit.
				transactionInProcessCount = queue.Count;
				return new TransactionalCommandBatch( this, queue.ToArray() );
			}
		}

		#endregion

		#region Private methods

		private void CompleteTransactionProcessing()
		{
			lock( locker )
			{
				if( !hasActiveTransactionProcessing )
					throw new InvalidOperationException( "There is no active transaction processing." );

				transaction.Commit();

				// Removes from the head only the groups that were in the snapshot.
				for ( int i = 0; i < transactionInProcessCount; i++ )
				{
					var commandSet = queue.Dequeue();
					commandCount -= commandSet.Count;
				}
				transactionInProcessCount = 0;
				hasActiveTransactionProcessing = false;
				transaction = null;
			}
		}

		private void AbortTransactionProcessing()
		{
			lock( locker )
			{
				Logger.Debug( "Processing of {0} commandSets was aborted.", transactionInProcessCount );
				transactionInProcessCount = 0;
				hasActiveTransactionProcessing = false;
				// The state is reset before Rollback, so a new batch can begin even if the
				// rollback throws.
				transaction.Rollback();
				transaction = null;
			}
		}

		#endregion
	}
}
