/*
 * Dispatches updater commands by their runtime type to handlers that check for updates, run an
 * installer, and restart applications afterward. InstallUpdate waits briefly for the process that
 * requested the install, then runs the installer with its error output logged, waiting in
 * one-minute slices up to the setup time limit, and reports success to the state manager only on
 * exit code zero. RestartAfterUpdate polls once a second for running-update info and starts either
 * the normal program or the fallback program, depending on whether the update finished, timed out
 * or outlasted the limit.
 */
using System;
using System.Diagnostics;
using System.Threading;
using NLog;
using Sync.Desktop.Updater.Common;
using Sync.Desktop.Updater.Common.Commands;
using Sync.Desktop.Updater.Common.Commands.SystemLevel;
using Sync.Desktop.Updater.Common.Commands.UserLevel;
using Sync.Desktop.Updater.Helpers.Setup;
using Sync.Common.Utils;    
using Sync.Common.Contracts;
using Switch = Sync.Common.Utils.Switch;

namespace Sync.Desktop.Updater.Application.Core.Impl
{
  public class UpdaterApplication : IUpdaterApplication
  {
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    private readonly IUpdateManager updateManager;
    private readonly IRunningUpdateManager runningUpdateManager;
    private readonly ISetupHelper setupHelper;
    private readonly IUpdaterStateManager updaterStateManager;
    private readonly ISetupInfoProvider setupInfoProvider;

    public UpdaterApplication(IUpdateManager updateManager, IRunningUpdateManager runningUpdateManager, ISetupHelper setupHelper, IUpdaterStateManager updaterStateManager, ISetupInfoProvider setupInfoProvider)
    {
      Guard.NotNull (updateManager, "updateManager");
      Guard.NotNull(runningUpdateManager, "runningUpdateManager");
      Guard.NotNull(setupHelper, "setupHelper");
      Guard.NotNull(updaterStateManager, "updaterStateManager");
      Guard.NotNull(setupInfoProvider, "setupInfoProvider");

      this.updateManager = updateManager;
      this.runningUpdateManager = runningUpdateManager;
      this.setupHelper = setupHelper;
      this.updaterStateManager = updaterStateManager;
      this.setupInfoProvider = setupInfoProvider;
    }

    public void ExecuteCommand(UpdaterCommand command)
    {
      Guard.NotNull (command, "command");

      Logger.Info("Executing command: {0}", command);

      // The handler is chosen by the command's runtime type; a type not listed here reaches
      // OtherwiseThrow.
      Switch.OnType (command)
        .Case<InstallUpdateCommand> (InstallUpdate)
        .Case<CheckAndInstallUpdateCommand> (CheckAndInstallUpdate)
        .Case<RestartAfterUpdateCommand> (RestartAfterUpdate)
        .Case<EnsureAllApplicationInstancesAreClosedCommand> (EnsureAllApplicationInstancesAreClosed)
        .Case<RestartClosedApplicationsCommand>(RestartClosedApplications)
        .OtherwiseThrow ("Unknown command");
    }

    /// <summary>
    /// Polls once a second for up to maxWaitTime, so one minute means at most 60 sleeps. Returns
    /// false on timeout or on any exception; GetProcessById throws when no process has that ID.
    /// </summary>
    private static bool WaitForProcessToExit(int processID, TimeSpan maxWaitTime)
    {
      try
      {
        Logger.Info("Waiting for process with ID={0} to exit for {1}.", processID, maxWaitTime);

        var process = Process.GetProcessById(processID);

        // The integer counter is compared with fractional seconds, so 90.5 seconds gives 91
        // iterations.
        for (int i = 0; i < maxWaitTime.TotalSeconds; i++)
        {
          if (process.HasExited)
            break;

          Thread.Sleep(1000);
        }

        if (process.HasExited)
        {
          Logger.Info("Process has exited.");
          return true;
        }

        Logger.Error("Process has not exited after {0}.", maxWaitTime);
      }
      catch (Exception exception)
      {
        Logger.Warn(exception, "Exception while waiting for old process to exit.");
      }
      return false;
    }

    private void RestartClosedApplications(RestartClosedApplicationsCommand command)
    {
      setupHelper.RestartClosedApplications();
    }

    private void EnsureAllApplicationInstancesAreClosed(EnsureAllApplicationInstancesAreClosedCommand command)
    {
      setupHelper.EnsureAllApplicationInstancesAreClosed();
    }

    private void RestartAfterUpdate(RestartAfterUpdateCommand command)
    {
      Guard.NotNull (command.StartAfterUpdate, "command", "command.StartAfterUpdate != null");
      Guard.NotNull (command.StartWhenUpdateFails, "command", "command.StartWhenUpdateFails != null");

      // One poll per second, so a limit of 30 minutes allows up to 1800 polls.
      for (int i = 0; i < setupInfoProvider.MaxSetupRunningTime.TotalSeconds; i++)
      {
        var runningUpdateInfo = runningUpdateManager.GetRunningUpdateInfo();

        // A null result means no update is running any more, which is taken as completion.
        if (runningUpdateInfo == null)
        {
          Logger.Debug("Updater is no longer running. Starting primary applications.");
          Process.Start(command.StartAfterUpdate.FilePath, command.StartAfterUpdate.Arguments);
          return;
        }

        // A timeout reported by the running update ends the wait at once with the fallback
        // program, without waiting for the full limit.
        if (runningUpdateInfo.HasTimedOut)
        {
          Logger.Error("Updater timed out. Starting backup application.");
          Process.Start(command.StartWhenUpdateFails.FilePath, command.StartWhenUpdateFails.Arguments);
          return;
        }

        // Logs at i = 0, 10, 20 and so on, that is, about every ten seconds.
        if (i % 10 == 0)
          Logger.Debug("Update is still in progress...");

        Thread.Sleep(TimeSpan.FromSeconds(1));
      }

      Logger.Error("Maximum wait time exceeded and update still did not complete successfully. Starting backup application.");
      // Reached when the limit passes while the update is still reported as running and has not
      // reported a timeout.
      Process.Start(command.StartWhenUpdateFails.FilePath, command.StartWhenUpdateFails.Arguments);
    }

    private void CheckAndInstallUpdate(CheckAndInstallUpdateCommand command)
    {
      updateManager.CheckForNewVersionAndInstall();
    }

    private void InstallUpdate(InstallUpdateCommand installUpdateCommand)
    {
      // The install continues whether or not that process exited within the minute.
      if (installUpdateCommand.WaitForProcessToExit.HasValue)
        WaitForProcessToExit(installUpdateCommand.WaitForProcessToExit.Value, TimeSpan.FromMinutes(1));

      // UseShellExecute must be false for RedirectStandardError to be allowed.
      var installerProcess = new Process
      {
        StartInfo =
        {
          FileName = installUpdateCommand.Installer.FilePath,
          Arguments = installUpdateCommand.Installer.Arguments,
          RedirectStandardError = true,
          UseShellExecute = false,
        }
      };

      // Lines arrive on a background thread only after BeginErrorReadLine, which must follow
      // Start; the last event carries null Data at the end of the stream.
      installerProcess.ErrorDataReceived += (sender, args) => Logger.Warn("Process error output: {0}", args.Data);

      installerProcess.Start();
      installerProcess.BeginErrorReadLine();
      Logger.Info("Waiting for installer process to complete. Process Id: {0}", installerProcess.Id);

      // A limit of 15 minutes allows up to 15 one-minute waits.
      for (int checkCount = 0; checkCount < setupInfoProvider.MaxSetupRunningTime.TotalMinutes; checkCount++)
      {
        if (installerProcess.WaitForExit((int)(TimeSpan.FromMinutes(1).TotalMilliseconds)))
        {
          // A nonzero exit code is only logged: nothing is thrown, and the state manager is not
          // told of success.
          if (installerProcess.ExitCode == 0)
          {
            Logger.Info("Installer process completed successfully");
            updaterStateManager.OnInstallationSucceeded();
          }
          else
            Logger.Error("Installer process completed with error code " + installerProcess.ExitCode);
          return;
        }

        Logger.Debug ("Still waiting for process to complete...");
      }
      // Thrown after the limit passes; the installer process is not stopped here.
      throw new ApplicationException ("Installer process failed to complete in time.");
    }
  }
}
