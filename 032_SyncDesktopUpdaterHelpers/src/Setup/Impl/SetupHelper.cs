/*
 * Prepares the machine for an install and cleans up after it.
 * EnsureAllApplicationInstancesAreClosed first records a running-update entry through
 * IRunningUpdateManager, which ApplicationUpdateNotifier polls for through GetRunningUpdateInfo.
 * It then waits for the tray process to exit and ends it by force if it does not.
 * RestartClosedApplications removes that entry again. The two folder methods create their folders
 * through IFileSystemHelper and then set opposite access rules: the client update info folder is
 * opened to everyone, while the installer extraction folder is restricted to the current user.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using NLog;
using Sync.Common.Contracts;
using Sync.Common.Utils.Extensions;
using Sync.Desktop.Updater.Common;

namespace Sync.Desktop.Updater.Helpers.Setup.Impl
{
	[SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1119:StatementMustNotUseUnnecessaryParenthesis", Justification = "Reviewed. Suppression is OK here.")]
	public class SetupHelper : ISetupHelper
	{
		private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

		private readonly IRunningUpdateManager runningUpdateManager;
		private readonly IApplicationInfoProvider applicationInfoProvider;
		private readonly ISetupInfoProvider setupInfoProvider;
		private readonly IFileSystemHelper fileSystemHelper;

		public SetupHelper(IRunningUpdateManager runningUpdateManager, IApplicationInfoProvider applicationInfoProvider, ISetupInfoProvider setupInfoProvider, IFileSystemHelper fileSystemHelper)
		{
			Guard.NotNull(runningUpdateManager, "runningUpdateManager");
			Guard.NotNull(applicationInfoProvider, "applicationInfoProvider");
			Guard.NotNull(setupInfoProvider, "setupInfoProvider");
			Guard.NotNull(fileSystemHelper, "fileSystemHelper");

			this.runningUpdateManager = runningUpdateManager;
			this.applicationInfoProvider = applicationInfoProvider;
			this.setupInfoProvider = setupInfoProvider;
			this.fileSystemHelper = fileSystemHelper;
		}

		public void EnsureAllApplicationInstancesAreClosed()
		{
			Logger.Debug("Ensuring all application instances are closed");

			// The entry carries the tray start parameters and MaxSetupRunningTime, and the
			// notifier treats it as an update in progress until HasTimedOut. It is written before
			// the wait so a polling instance can see it during the two-minute window.
			runningUpdateManager.SetRunningUpdateInfo(applicationInfoProvider.TrayApplicationStartParameters, setupInfoProvider.MaxSetupRunningTime);

			var processName = applicationInfoProvider.GetTrayApplicationProcessNameWithoutExtension();
			// Falls back to KillProcess only when instances still remain after the full two-minute
			// wait.
			if (!WaitForProcessToClose(TimeSpan.FromMinutes(2), processName))
			{
				KillProcess(processName);
			}
		}

		public void RestartClosedApplications()
		{
			runningUpdateManager.RemoveRunningUpdateInfo();
		}

		public void EnsureClientUpdateInfoFolderExists()
		{
			var path = applicationInfoProvider.GetClientUpdateInfosStoragePath();
			fileSystemHelper.EnsureDirectoryExists(path);
			fileSystemHelper.AddDirectoryWritePermissionsToEveryone(path);
		}

		public void EnsureInstallerExtractionFolderExists()
		{
			var path = applicationInfoProvider.GetInstallerExtractionFolder();
			// A null or empty path skips both the folder creation and the permission change.
			if (!string.IsNullOrEmpty(path))
			{
				fileSystemHelper.EnsureDirectoryExists(path);
				fileSystemHelper.SetDirectoryWritePermissionsToCurrentUserOnly(path);
			}
		}

		/// <summary>
		/// Polls by name once per second. For two minutes, TotalSeconds is 120, so there are up to
		/// 120 checks with a one-second sleep after each failed one, about 120 seconds in all. It
		/// returns true as soon as no process with that name is found.
		/// </summary>
		private static bool WaitForProcessToClose(TimeSpan maxWaitTime, string processName)
		{
			Logger.Debug("Waiting for process '{0}' to close for {1}", processName, maxWaitTime);

			for (var remaining = 0; remaining < maxWaitTime.TotalSeconds; remaining++)
			{
				// GetProcessesByName matches the process name without its extension, which is why
				// the caller passes the name without extension.
				var processes = Process.GetProcessesByName(processName);
				if (!processes.Any())
				{
					Logger.Debug("All '{0}' process are closed.", processName);
					return true;
				}

				Thread.Sleep(1000);
			}

			Logger.Error("Process {0} failed to close in {1}", processName, maxWaitTime);
			return false;
		}

		/// <summary>
		/// Ends every process with the given name, first by asking its main window to close and
		/// then by force.
		/// </summary>
		private static void KillProcess(string processName)
		{
			var processes = Process.GetProcessesByName(processName);
			foreach (var process in processes)
			{
				Logger.Debug("Closing process '{0}' {1}.", processName, process.Id);

				try
				{
					// CloseMainWindow returns false when no close message could be sent, for
					// example when there is no main window, and only then is the 5000 ms wait
					// skipped.
					var closeMessageSent = process.CloseMainWindow();
					if (closeMessageSent)
					{
						Logger.Info("Sent close message, waiting for exit.");
						if (!process.WaitForExit(5000))
						{
							Logger.Info("Process failed to exit in time.");
						}
					}
				}
				catch (Exception ex)
				{
					Logger.Info(ex, "Failed to close main window.");
				}

				// This runs separately from the close attempt, so a failure there still leads to a
				// kill. Each failure is only logged, so the loop goes on to the remaining
				// processes.
				try
				{
					// Skips processes that already exited after the close message.
					if (!process.HasExited)
					{
						Logger.Debug("Killing process '{0}'.", process.Id);
						process.Kill();
					}
				}
				catch (Exception ex)
				{
					Logger.Error(ex, "Failed to kill process {0}.", process.Id);
				}
			}
		}
	}
}
