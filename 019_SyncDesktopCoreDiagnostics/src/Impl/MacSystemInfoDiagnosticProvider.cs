/*
 * Runs system_profiler for hardware, memory, network, storage, install history and logs through
 * /bin/sh, redirecting its output to fileName in the report folder. As with the pluginkit
 * provider, the path is passed in REPORT_FILE, and the process is killed if it has not exited
 * within 60 seconds. A failure to start the shell is not caught here and propagates into Build.
 */
using System.Diagnostics;
using System.IO;
using NLog;
using Sync.Common.Contracts;

namespace Sync.Desktop.Core.Diagnostics.Impl
{
	class MacSystemInfoDiagnosticProvider : IDiagnosticProvider
	{
		private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

		private readonly string fileName;

		public MacSystemInfoDiagnosticProvider(string fileName)
		{
			Guard.NotNullOrEmpty(fileName, "fileName");

			this.fileName = fileName;
		}

		public void CreateDiagnosticFiles(string reportFolder)
		{
			Guard.NotNullOrEmpty(reportFolder, "reportFolder");

			const string profilerArgs = "SPHardwareDataType SPMemoryDataType SPNetworkDataType SPStorageDataType SPInstallHistoryDataType SPLogsDataType ";

			string systemCommand = string.Format(
				"/usr/sbin/system_profiler {0} > \\\"$REPORT_FILE\\\"", profilerArgs);

			var processInfo = new ProcessStartInfo
			{
				FileName = "/bin/sh",
				Arguments = string.Format("-c \"{0}\"", systemCommand),
				WindowStyle = ProcessWindowStyle.Hidden,
				CreateNoWindow = true,
				UseShellExecute = false
			};
			processInfo.EnvironmentVariables["REPORT_FILE"] = Path.Combine(reportFolder, fileName);

			Logger.Debug("Starting system info collection process");
			// This using has no braces, so its scope is the whole if/else that follows, and the
			// process is disposed after the wait or the kill.
			using (Process systemInfoProcess = Process.Start(processInfo))
			if (!systemInfoProcess.WaitForExit(60000))
			{
				Logger.Error("Failed to collect system info in time.");
				systemInfoProcess.Kill();
			}
			else
			{
				Logger.Debug("System info collection process completed. Result:{0}, HasExited: {1}",
					systemInfoProcess.ExitCode, systemInfoProcess.HasExited);
			}
		}
	}
}
