/*
 * Base for batch updaters that run as a one-way state machine. Start moves Created to InProcess
 * and Complete moves InProcess to Completed, each by running a subclass hook through Perform.
 * Dispose releases any held Lock and clears it, so a second Dispose does nothing.
 */
using System;

namespace Sync.Desktop.Core.Items.Impl.Services.Batch
{
	internal abstract class BatchUpdater : IDisposable
	{
		protected BatchUpdater()
		{
			State = BatchUpdaterState.Created;
		}

		public IDisposable Lock { get; set; }

		protected BatchUpdaterState State { get; private set; }

		public void Start()
		{
			Perform(DoStart, requiredState: BatchUpdaterState.Created, newState: BatchUpdaterState.InProcess);
		}

		public void Complete()
		{
			Perform(DoComplete, requiredState: BatchUpdaterState.InProcess, newState: BatchUpdaterState.Completed);
		}

		public void Dispose()
		{
			if (Lock != null)
			{
				Lock.Dispose();
				Lock = null;
			}
		}

		protected abstract void DoStart();

		protected abstract void DoComplete();

		protected void Perform(Action action, BatchUpdaterState requiredState, BatchUpdaterState newState)
		{
			CheckState(requiredState);

			try
			{
				action.Invoke();
				State = newState;
			}
			catch
			{
				State = BatchUpdaterState.Failed;
				// The state stays Failed after the rethrow, so any later Start or Complete call
				// fails the state check instead of running again.
				throw;
			}
		}

		protected void CheckState(BatchUpdaterState requiredState)
		{
			if (State != requiredState)
			{
				throw new InvalidOperationException(string.Format("Required state: {0}. Actual state: {1}.", requiredState, State));
			}
		}
	}
}
