/*
 * Runs pluginkit through /bin/sh with its output redirected to fileName in the report folder. It
 * waits up to 20 seconds and kills the process if it has not exited by then. The target path is
 * passed in the REPORT_FILE environment variable and is double-quoted in the command, so spaces in
 * it need no escaping. No try/catch wraps this, so a failure to start the shell propagates into
 * Build.
 */
using System.Diagnostics;
using System.IO;
using NLog;
using Sync.Common.Contracts;

namespace Sync.Desktop.Core.Diagnostics.Impl
{
	class MacPluginkitDiagnosticProvider : IDiagnosticProvider
	{
		private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

		private readonly string fileName;

		public MacPluginkitDiagnosticProvider(string fileName)
		{
			Guard.NotNullOrEmpty(fileName, "fileName");

			this.fileName = fileName;
		}

		public void CreateDiagnosticFiles(string reportFolder)
		{
			Guard.NotNullOrEmpty(reportFolder, "reportFolder");
			const string systemCommand = "/usr/bin/pluginkit -m --raw > \\\"$REPORT_FILE\\\"";
			var processInfo = new ProcessStartInfo
			{
				FileName = "/bin/sh",
				Arguments = string.Format("-c \"{0}\"", systemCommand),
				WindowStyle = ProcessWindowStyle.Hidden,
				CreateNoWindow = true,
				UseShellExecute = false
			};
			processInfo.EnvironmentVariables["REPORT_FILE"] = Path.Combine(reportFolder, fileName);

			Logger.Debug("Starting pluginkit info collection process");
			using (Process systemInfoProcess = Process.Start(processInfo))
			{
				if (!systemInfoProcess.WaitForExit(20000))
				{
					Logger.Error("Failed to collect pluginkit info in time.");
					systemInfoProcess.Kill();
				}
				else
				{
					Logger.Debug("Pluginkit info collection process completed. Result:{0}, HasExited: {1}",
						systemInfoProcess.ExitCode, systemInfoProcess.HasExited);
				}
			}
		}
	}
}
