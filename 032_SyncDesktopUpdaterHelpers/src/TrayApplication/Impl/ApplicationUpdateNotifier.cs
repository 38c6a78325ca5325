/*
 * Watches for the running-update entry that setup writes and reacts to it once per monitoring
 * session. StartUpdateMonitoring checks immediately and then every five seconds on a thread-pool
 * thread. The first time an entry is present and not timed out, it launches the updater from the
 * temp folder with a RestartAfterUpdateCommand and raises NotifyUserAboutPendingUpdateAndShutDown.
 * The syncRoot lock and the notifiedAboutUpdate flag keep the immediate check and the polling loop
 * from both firing.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using NLog;
using Sync.Common.Contracts;
using Sync.Common.Utils.Extensions;
using Sync.Desktop.Updater.Common;
using Sync.Desktop.Updater.Common.Commands.UserLevel;

namespace Sync.Desktop.Updater.Helpers.TrayApplication.Impl
{
	[SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1119:StatementMustNotUseUnnecessaryParenthesis", Justification = "Reviewed. Suppression is OK here.")]
	public class ApplicationUpdateNotifier : IApplicationUpdateNotifier
	{
		private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
		private static readonly TimeSpan UpdateInProgressCheckInterval = TimeSpan.FromSeconds(5);

		private readonly IRunningUpdateManager runningUpdateManager;
		private readonly IUpdaterDeployer updaterDeployer;
		private readonly IApplicationInfoProvider applicationInfoProvider;

		private readonly object syncRoot = new object();
		private CancellationTokenSource cts;
		/// <summary>
		/// Set on the first detection, so OnUpdateStarted runs at most once until
		/// StartUpdateMonitoring resets it.
		/// </summary>
		private bool notifiedAboutUpdate;

		public ApplicationUpdateNotifier(IRunningUpdateManager runningUpdateManager, IUpdaterDeployer updaterDeployer, IApplicationInfoProvider applicationInfoProvider)
		{
			Guard.NotNull(runningUpdateManager, "runningUpdateManager");
			Guard.NotNull(updaterDeployer, "updaterDeployer");
			Guard.NotNull(applicationInfoProvider, "applicationInfoProvider");

			this.runningUpdateManager = runningUpdateManager;
			this.updaterDeployer = updaterDeployer;
			this.applicationInfoProvider = applicationInfoProvider;
		}

		public event EventHandler NotifyUserAboutPendingUpdateAndShutDown;

		/// <summary>
		/// True only when an entry exists and has not timed out, the same test
		/// CheckForUpdateInProgress uses.
		/// </summary>
		public bool IsUpdateInProgress()
		{
			var runningUpdateInfo = runningUpdateManager.GetRunningUpdateInfo();
			if (runningUpdateInfo == null)
			{
				return false;
			}

			if (runningUpdateInfo.HasTimedOut)
			{
				Logger.Debug("Got expired update info: {0}", runningUpdateInfo);
				return false;
			}

			return true;
		}

		public void StartUpdateMonitoring()
		{
			Logger.Debug("Starting update monitoring");

			// Cancels the loop left from an earlier start so it stops at its next turn.
			if (cts != null)
			{
				cts.Cancel();
			}

			// The loop captures this local rather than the field, so it keeps watching its own
			// source after a later start replaces cts.
			var tokenSource = cts = new CancellationTokenSource();
			notifiedAboutUpdate = false;

			// This first check runs on the caller's thread, so an update already underway is found
			// at once and any exception from it reaches the caller.
			CheckForUpdateInProgress();

			ThreadPool.QueueUserWorkItem(state =>
				{
					while (!tokenSource.IsCancellationRequested)
					{
						try
						{
							// Sleeps before checking because the first check already ran.
							// Cancellation is seen only at the top of the loop, so stopping can
							// take up to five seconds plus one check.
							Thread.Sleep(UpdateInProgressCheckInterval);

							CheckForUpdateInProgress();
						}
						catch (Exception ex)
						{
							// Errors are logged and polling continues.
							Logger.Error(ex, "Failed to check for update in progress");
						}
					}
				});
		}

		public void StopUpdateMonitoring()
		{
			Logger.Debug("Stopping update monitoring");

			cts.Cancel();
		}

		private void CheckForUpdateInProgress()
		{
			lock (syncRoot)
			{
				var runningUpdateInfo = runningUpdateManager.GetRunningUpdateInfo();
				if (runningUpdateInfo == null)
				{
					return;
				}

				if (runningUpdateInfo.HasTimedOut)
				{
					// Ignore update notifications which haven't been cleaned up by proper server that is running setup.
					return;
				}

				if (!notifiedAboutUpdate)
				{
					Logger.Info("Update started: {0}", runningUpdateInfo);
					// Set before OnUpdateStarted, so if that call throws, the update is not
					// reported again in this session.
					notifiedAboutUpdate = true;
					OnUpdateStarted(runningUpdateInfo.ProcessToStartOnSuccessfullUpdate);
				}
			}
		}

		private void OnUpdateStarted(ProcessStartParameters startProcessAfterUpdate)
		{
			// StartAfterUpdate comes from the entry; StartWhenUpdateFails falls back to the tray
			// application's own start parameters.
			var command = new RestartAfterUpdateCommand
			{
				StartAfterUpdate = startProcessAfterUpdate,
				StartWhenUpdateFails = applicationInfoProvider.TrayApplicationStartParameters
			};

			updaterDeployer.StartUpdaterFromTempFolder(command);

			// Raised only after StartUpdaterFromTempFolder returns, and while
			// CheckForUpdateInProgress still holds syncRoot.
			this.RaiseEvent(NotifyUserAboutPendingUpdateAndShutDown);
		}
	}
}
