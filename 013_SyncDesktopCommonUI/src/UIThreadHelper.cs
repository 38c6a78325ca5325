/*
 * Records the UI thread, its SynchronizationContext and a TaskScheduler for it once at startup,
 * then lets any thread run work there or check which thread it is on.
 * InitializeWithCurrentThreadAndContext must run first, on the UI thread; every other public
 * member except the reset throws InvalidOperationException until it has. ExecuteOnUIThread runs
 * the action inline when already on the UI thread and otherwise posts it and blocks until it
 * finishes. ExecuteAsyncOnUIThread posts without waiting, and ExecuteAsyncOnNonUIThread queues to
 * the thread pool. The fields are volatile so that other threads see the values set on the startup
 * thread.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Sync.Common.Contracts;
using NLog;

namespace Sync.Desktop.Common.UI
{
	public static class UIThreadHelper
	{
		private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
		/// <summary>
		/// Each of the two timed waits lasts this long, so the deadlock warning is logged after two
		/// minutes in total.
		/// </summary>
		private static readonly TimeSpan DeadlockWarningHalfTime = TimeSpan.FromMinutes(1);
		private static volatile Thread uiThread;
		private static volatile TaskScheduler taskScheduler;
		private static volatile SynchronizationContext context;
		private static volatile bool initialized;

		public static TaskScheduler TaskScheduler
		{
			get
			{
				CheckInitialized();
				return taskScheduler;
			}
		}

		private static bool IsRunningOnUIThread
		{
			get { return ReferenceEquals(uiThread, Thread.CurrentThread); }
		}

		/// <summary>
		/// Must be called on a thread that has a SynchronizationContext, such as the UI dispatcher
		/// thread, because FromCurrentSynchronizationContext throws when there is none. A second
		/// call throws unless ResetCurrentThreadAndContext ran in between.
		/// </summary>
		public static void InitializeWithCurrentThreadAndContext()
		{
			if (!initialized)
			{
				uiThread = Thread.CurrentThread;
				context = SynchronizationContext.Current;
				taskScheduler = TaskScheduler.FromCurrentSynchronizationContext();
				initialized = true;
				Guard.Assert(uiThread != null, "uiThread != null");
				Guard.Assert(context != null, "context != null");
				Guard.Assert(taskScheduler != null, "taskScheduler != null");
				return;
			}
			throw new InvalidOperationException(
				"The UI thread can be set only once. You should do it on application start.");
		}

		public static void ExecuteOnUIThread(Action action)
		{
			ExecuteOnUIThread(action, CancellationToken.None, null);
		}

		public static void ExecuteOnUIThread(Action action, CancellationToken cancellationToken, string callerToken = null)
		{
			Guard.NotNull(action, "action");
			CheckInitialized();
			cancellationToken.ThrowIfCancellationRequested();
			// Running inline avoids the UI thread posting work to itself and then blocking while
			// it waits for that same work.
			if (IsRunningOnUIThread)
			{
				action();
				return;
			}
			var completionEvent = new ManualResetEventSlim();
			context.Post(state =>
			{
				try
				{
					if (!cancellationToken.IsCancellationRequested)
					{
						action();
					}
				}
				finally
				{
					// Set in finally so the waiting caller is released even when action throws or
					// is skipped after cancellation; an exception from action surfaces on the UI
					// thread, not in the caller.
					completionEvent.Set();
				}
			}, null);
			// Wait with the token throws OperationCanceledException once the token is cancelled,
			// which ends this call without waiting for the posted action.
			if (!completionEvent.Wait(DeadlockWarningHalfTime, cancellationToken) &&
			    !completionEvent.Wait(DeadlockWarningHalfTime, cancellationToken))
			{
				// There are two wait calls in case someone connects the dbg and prevents suspending the process.
				Logger.Fatal("Possible deadlock. Waiting for UI thread to process request {0}for {1} min. Stack trace: {2}",
					callerToken == null ? string.Empty : string.Format("{0} ", callerToken),
					DeadlockWarningHalfTime.TotalMinutes * 2,
					new StackTrace().ToString());
				// After logging, it keeps waiting with no timeout and returns only when the action
				// completes or the token is cancelled.
				completionEvent.Wait(cancellationToken);
				Logger.Debug("UI thread action{0} finished after timeout", callerToken == null ? string.Empty : string.Format(" from {0}", callerToken));
			}
		}

		public static void ExecuteAsyncOnUIThread(Action action)
		{
			ExecuteAsyncOnUIThread(action, CancellationToken.None);
		}

		public static void ExecuteAsyncOnUIThread(Action action, CancellationToken cancellationToken)
		{
			Guard.NotNull(action, "action");
			CheckInitialized();
			context.Post(state =>
			{
				if (!cancellationToken.IsCancellationRequested)
				{
					action();
				}
			},
				null);
		}

		public static void ExecuteAsyncOnNonUIThread(Action action)
		{
			Guard.NotNull(action, "action");
			CheckInitialized();
			// Still requires initialization, even though the stored context is not used here.
			ThreadPool.QueueUserWorkItem(state => action());
		}

		public static void EnsureRunningOnUIThread()
		{
			CheckInitialized();
			if (!IsRunningOnUIThread)
			{
				throw new InvalidOperationException("This method must run on UI thread");
			}
		}

		public static void EnsureRunningOnNonUIThread()
		{
			CheckInitialized();
			if (IsRunningOnUIThread)
			{
				throw new InvalidOperationException("This method must not run on UI thread");
			}
		}

		/// <summary>
		/// Resets UIThreadHelper initial state and allows init it again.
		/// <remarks>This method is intended for using in unit tests</remarks>
		/// </summary>
		public static void ResetCurrentThreadAndContext()
		{
			// Only the flag is cleared; the stored thread, context and scheduler stay in place
			// until the next initialization overwrites them.
			initialized = false;
		}

		private static void CheckInitialized()
		{
			if (!initialized)
			{
				throw new InvalidOperationException(
					"The UI thread should be set.");
			}
		}
	}
}
