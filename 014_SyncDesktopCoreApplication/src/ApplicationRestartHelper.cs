/*
 * Relaunches the entry executable with the settings this run read from the command line and
 * environment. It drops the keys in ApplicationSettingsKeys.ExcludeFromRestartKeys and adds any
 * caller overrides. When requested, the current process ID is passed under WaitForProcessToExit,
 * so the new instance can call WaitForOldProcessToExit and block for up to 30 seconds until the
 * old process ends. The launch line is logged with the password value masked.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

using NLog;

using Sync.Common.Contracts;
using Sync.Common.Utils.Extensions;
using Sync.Common.Utils.Settings;
using Sync.Desktop.Core.Common.Settings;

namespace Sync.Desktop.Core.Application
{
	public static class ApplicationRestartHelper
	{
		private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();

		private readonly static TimeSpan WaitOldProcessForExitTimeout = TimeSpan.FromSeconds(30);

		/// <summary>
		/// Gets command line args that should be used during restart.
		/// </summary>
		/// <returns>Dictionary with restart args.</returns>
		public static IDictionary<string, string> GetRestartCommandLineArgs()
		{
			var settingsReader = new SettingsReader(new CommandLineSettingsSource(), new EnvironmentVariableSettingsSource());
			var restartArgs = settingsReader.GetSettings();

			foreach (var key in ApplicationSettingsKeys.ExcludeFromRestartKeys)
			{
				restartArgs.Remove(key);
			}

			return restartArgs;
		}

		public static void StartNewAppInstance(bool waitCurrentProcessShutdownAfterStart, IDictionary<string, string> additionalCommandLineArgs = null)
		{
			// Later writes win: restart args first, then additionalCommandLineArgs, then
			// WaitForProcessToExit.
			var args = new Dictionary<string, string>();

			foreach (var kvp in GetRestartCommandLineArgs())
			{
				args[kvp.Key] = kvp.Value;
			}

			if (additionalCommandLineArgs != null)
			{
				foreach (var kvp in additionalCommandLineArgs)
				{
					args[kvp.Key] = kvp.Value;
				}
			}

			if (waitCurrentProcessShutdownAfterStart)
			{
				var currentProcessID = Process.GetCurrentProcess().Id;
				// For example, a launch from process 4120 gives the new instance
				// WaitForProcessToExit set to 4120.
				args[ApplicationSettingsKeys.WaitForProcessToExit] = currentProcessID.ToString();
			}

			var exeLocation = Assembly.GetEntryAssembly().Location;
			var arguments = CommandLineHelper.BuildArgumentsString(args);
			// Only the logged copy is masked; the Password key, matched case-insensitively, still
			// passes its real value to Process.Start.
			Logger.Info("Start application: '{0} {1}'.", exeLocation, CommandLineHelper.BuildArgumentsString(args.ToDictionary(x => x.Key,
				x => string.Equals(x.Key, ApplicationSettingsKeys.PasswordKey, StringComparison.OrdinalIgnoreCase) ? "********" : x.Value)));
			Process.Start(exeLocation, arguments);
		}

		public static void WaitForOldProcessToExit(int processID)
		{
			Guard.Requires(processID > 0, "processID");

			Logger.Info("Old process ID: {0}.", processID);

			try
			{
				// Process IDs can be reused, so a match with the current process means there is
				// nothing to wait for.
				if (Process.GetCurrentProcess().Id == processID)
				{
					Logger.Info("Old process ID was reassigned to current process.");
				}
				else
				{
					Logger.Info("Waiting for old process to exit.");

					Process oldProcess = null;
					try
					{
						// This throws ArgumentException when no process has the ID; oldProcess
						// then stays null and counts as exited.
						oldProcess = Process.GetProcessById(processID);
					}
                    catch (ArgumentException)
                    {
						// process has already exited
					}

					if (oldProcess == null || oldProcess.HasExited || oldProcess.WaitForExit((int)WaitOldProcessForExitTimeout.TotalMilliseconds))
					{
						Logger.Info("Old process has exited.");
					}
					else
					{
						Logger.Warn("Old process has not exited after 30 seconds.");
					}
				}
			}
			catch (Exception ex)
			{
				// Other failures are logged and swallowed.
				Logger.Warn(ex, "Error while waiting for old process to exit.");
			}
		}
	}
}
