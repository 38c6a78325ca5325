/*
 * Drains a RepositoryTransactionQueue in batches. Each DoWork call goes ahead only when enough
 * commands are waiting or enough time has passed since the last check. It then runs the whole
 * batch inside one database transaction, commits it, and repeats while commands remain. A failed
 * batch is logged and stays queued for a later call.
 */
using System;
using NLog;
using Sync.Common.Contracts;
using Sync.Common.Utils.Extensions;
using Sync.Desktop.Core.Common.Time;
using Sync.Desktop.Core.Common.Tasks.Impl;

namespace Sync.Desktop.Core.Common.Repository.Impl
{
	public sealed class ProcessRepositoryTransactionQueueTask : Task
	{
		#region Fields

		private static readonly Logger ClassLogger = LogManager.GetCurrentClassLogger();
		private readonly RepositoryTransactionQueue queue;
		private readonly ITimeService timeService;
		private readonly int minBatchSize;
		private readonly TimeSpan batchProcessingTimeout;

		/// <summary>
		/// Time of the last batch attempt. It stays null until the first attempt, and while it is
		/// null the timeout check always passes.
		/// </summary>
		private TimeSpan? lastCheckTime;

		private long totalCommandExecuted;
		private long totalTransactionsExecuted;
		private long totalBatchesExecuted;

		#endregion

		#region Constructors

		public ProcessRepositoryTransactionQueueTask( RepositoryTransactionQueue queue, ITimeService timeService, int minBatchSize, TimeSpan batchProcessingTimeout )
			: base( ClassLogger )
		{
			Guard.NotNull( queue, "queue" );
			Guard.NotNull( timeService, "timeService" );
			Guard.Assert( minBatchSize > 0, "minBatchSize > 0" );

			this.queue = queue;
			this.timeService = timeService;
			this.minBatchSize = minBatchSize;
			this.batchProcessingTimeout = batchProcessingTimeout;
		}

		#endregion

		#region Properties

		public bool QueueIsEmpty
		{
			get { return queue.CommandCount == 0; }
		}

		#endregion

		#region Task methods

		protected override void DoWork()
		{
			// Each pass goes through the size-or-timeout gate again. lastCheckTime was just
			// updated, so leftovers below minBatchSize wait for a later call.
			do
			{
				var currentTime = timeService.GetCurrentTime();

				// Example with minBatchSize 100 and a 5 second timeout: 30 commands 2 seconds
				// after the last check wait. 30 commands after 5 seconds are processed, and so are
				// 120 commands at any time.
				if ( !IsBatchSizeReached( queue.CommandCount ) && !IsBatchProcessingTimeoutReached( currentTime ) )
					return;

				// Updated even when the queue turns out to be empty, so the timeout counts from
				// this check.
				lastCheckTime = currentTime;

				if ( !QueueIsEmpty )
				{
					try
					{
						Logger.LogOnceEvery( TimeSpan.FromSeconds( 15 ), LogLevel.Debug, "Executing {0} commands to {1} repository. Total executed commands: {2:N0}; transactions: {3:N0}; batches: {4:N0}",
							queue.CommandCount, queue.RepositoryName, totalCommandExecuted, totalTransactionsExecuted, totalBatchesExecuted );

						// Read before the batch is taken, only to add to the running totals that
						// are logged.
						var commandCount = queue.CommandCount;
						var transactionCount = queue.TransactionCount;

						// Disposing the batch without CompleteTransaction rolls the database
						// transaction back and leaves the commands queued. So an exception in
						// Execute or in the commit leads to a retry on a later call.
						using ( var batch = queue.BeginTransactionProcessing() )
						{
							batch.Execute();
							batch.CompleteTransaction();
						}

						totalCommandExecuted += commandCount;
						totalTransactionsExecuted += transactionCount;
						totalBatchesExecuted += 1;
					}
					catch ( Exception ex )
					{
						Logger.Error( ex, "Exception thrown while processing request batch" );
						// Returning ends the loop, so a failing batch is not retried again within
						// this call.
						return;
					}
				}
			} while ( !QueueIsEmpty );
		}

		#endregion

		#region Private methods

		private bool IsBatchSizeReached( int commandsCount )
		{
			return commandsCount >= minBatchSize;
		}

		private bool IsBatchProcessingTimeoutReached( TimeSpan currentTime )
		{
			return !lastCheckTime.HasValue
				|| ( currentTime - lastCheckTime.Value >= batchProcessingTimeout );
		}

		#endregion
	}
}
