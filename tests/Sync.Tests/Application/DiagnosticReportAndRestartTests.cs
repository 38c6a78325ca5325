/*
 * Starts the real tray program under mono as a child process against a StorageServerFixture that
 * keeps its data in a per-test temp folder, then drives it over its Thrift RPC server. Each Tray
 * copies stdout and stderr into one shared buffer, and WaitFor blocks on that buffer until a line
 * shows up. Each Call reads the RPC port from the info file in the application folder and opens a
 * new connection. One test polls a diagnostic report until the server has it. The other raises
 * unhandled exceptions and follows the restart count through the log, the host log file and the
 * restarted process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Sync.Desktop.Core.Thrift.Common.Gen;
using Sync.Desktop.Core.Thrift.Common;
using Sync.Tests.ServiceClients;
using Thrift.Protocol;
using Thrift.Transport;
using Xunit;

namespace Sync.Tests.Application
{
	/// <summary>
	/// The tray program itself against the storage-server stand-in (which keeps its reports in its data folder),
	/// driven over its RPC server as a plug-in would.
	/// </summary>
	public class DiagnosticReportAndRestartTests : IDisposable
	{
		/// <summary>
		/// Resolved next to the test assembly, so the tray executable must be copied into the test
		/// output folder.
		/// </summary>
		private static readonly string TrayProgram = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Sync.Desktop.Mac.exe");

		/// <summary>
		/// A fresh folder per test instance keeps the server data, the tray's application folder
		/// and host.log apart between runs.
		/// </summary>
		private readonly string folder = Path.Combine(Path.GetTempPath(), "Sync.Tests.Diagnostic-" + Guid.NewGuid().ToString("N"));
		private readonly StorageServerFixture server;

		public DiagnosticReportAndRestartTests()
		{
			// The server writes its reports under folder/server/reports, which is where the report
			// test looks for the uploaded file.
			server = new StorageServerFixture("--data \"" + Path.Combine(folder, "server") + "\"");
		}

		public void Dispose()
		{
			// The server is disposed before the folder is deleted. Each tray is already disposed
			// by its using block by then.
			server.Dispose();
			Directory.Delete(folder, true);
		}

		[Fact]
		public void DiagnosticReportCreatedAndSentOverRpc_ReachesTheStorageServerAsUploaded()
		{
			using (var tray = new Tray(this))
			{
				tray.WaitFor("Substate: WaitingForSyncFolderSettings");
				// The call only begins the report; the returned info carries the Id that later
				// status queries use.
				DiagnosticReportInfo info = tray.Call("Management", p => new ManagementService.Client(p).beginCreateAndSendDiagnosticReport());

				var watch = Stopwatch.StartNew();
				// Polls every 500 ms for at most 60 seconds and stops early on either final
				// status, so an upload error fails the assert below quickly instead of timing out.
				while (info.Status != DiagnosticReportStatus.Uploaded && info.Status != DiagnosticReportStatus.NotUploadedBecausOfError && watch.Elapsed < TimeSpan.FromSeconds(60))
				{
					Thread.Sleep(500);
					info = tray.Call("Management", p => new ManagementService.Client(p).getDiagnosticReportInfo(info.Id));
				}

				Assert.Equal(DiagnosticReportStatus.Uploaded, info.Status);
				// Exactly one file must exist in the server's reports folder, and its name must
				// contain the report id between dots.
				string report = Assert.Single(Directory.GetFiles(Path.Combine(folder, "server", "reports")));
				Assert.Contains("." + info.CreationResult.ReportId + ".", Path.GetFileName(report));
			}
		}

		[Fact]
		public void UnhandledException_RestartsInDiagnosticModeCountingAttempts_AndStopsAfterTheThird()
		{
			// Starting at attempt 2 means the first crash uses the last allowed restart (3 of 3)
			// and the second crash hits the limit.
			using (var tray = new Tray(this, "/RecoveryAttempt:2"))
			{
				tray.WaitFor("Service 'TcpThriftServer' started.");
				tray.Call("Testing", p => { new TestingService.Client(p).emulateUnhandledException(); return 0; });

				tray.WaitFor("Restarting application in diagnostic mode");
				// The restart message in the log shows the attempt count was raised from 2 to 3.
				Assert.Contains("Restart application in diagnostic mode. Attempt 3 from 3.", tray.Log);
				tray.WaitForExit();
				// host.log is the file named by SYNC_HOST_LOG. It must hold the arguments of the
				// restart, with diagnostic mode on and the raised attempt count.
				Assert.Contains("/EnableDiagnostic:true /RecoveryAttempt:3", File.ReadAllText(Path.Combine(folder, "host.log")));

				// the restarter starts the tray again, on the same output
				tray.WaitFor("Service 'TcpThriftServer' started.", 2);
				Assert.Contains("Diagnostic mode enabled.", tray.Log);
				tray.Call("Testing", p => { new TestingService.Client(p).emulateUnhandledException(); return 0; });

				tray.WaitFor("Cannot restart application in diagnostic mode. Maximum allowed attempts (3) reached.");
				// Exactly one host.log line starts with "restarter", so the second crash did not
				// launch another process.
				Assert.Single(File.ReadAllLines(Path.Combine(folder, "host.log")), line => line.StartsWith("restarter"));
			}
		}

		/// <summary>The tray program on a fresh application folder, with the testing RPC service on.</summary>
		private sealed class Tray : IDisposable
		{
			/// <summary>
			/// Written by both output callbacks and read by Log and WaitFor. The buffer also serves
			/// as the monitor lock and pulse object.
			/// </summary>
			private readonly StringBuilder output = new StringBuilder();
			private readonly Process process;
			/// <summary>
			/// Matches the /ApplicationFolderPath argument, so Call and Dispose find the
			/// RpcServerInfo file the tray writes there.
			/// </summary>
			private readonly string appFolder;

			public Tray(DiagnosticReportAndRestartTests test, string moreArguments = "")
			{
				string p = test.server.BaseUri.ToString().TrimEnd('/');
				appFolder = Path.Combine(test.folder, "app");
				// Every path points under the test folder. Single-instance mode is off so several
				// trays can run at once, and the testing service is enabled so
				// emulateUnhandledException can be called.
				var arguments = string.Format(
					"\"{0}\" /LocatorServiceBaseUri:{1} /ApplicationFolderPath:\"{2}/app\" /SyncFolderPath:\"{2}/Sync\" /ClientUpdateInfosStoragePath:\"{2}/clients\" " +
					"/UnifiedLoginPageUri:{1}/signin /UnifiedLoginRedirectUri:{1}/signin/done/ /UnifiedLoginClientId:sync-desktop /EnableSingleInstanceMode:false " +
					"/EnableTestingService:true {3}",
					TrayProgram, p, test.folder, moreArguments);
				var startInfo = new ProcessStartInfo("mono", arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
				startInfo.EnvironmentVariables["SYNC_HOST_LOG"] = Path.Combine(test.folder, "host.log");
				process = new Process { StartInfo = startInfo };
				// Output and error lines go into the same buffer, and PulseAll wakes any WaitFor
				// blocked in Monitor.Wait.
				DataReceivedEventHandler onLine = (s, e) =>
				{
					lock (output)
					{
						output.AppendLine(e.Data);
						Monitor.PulseAll(output);
					}
				};
				process.OutputDataReceived += onLine;
				process.ErrorDataReceived += onLine;
				process.Start();
				// Asynchronous reads must start after Start; without them the callbacks never
				// fire.
				process.BeginOutputReadLine();
				process.BeginErrorReadLine();
			}

			public string Log
			{
				get { lock (output) { return output.ToString(); } }
			}

			/// <summary>
			/// Waits until the buffer holds at least times copies of line, failing with the whole
			/// log after 60 seconds.
			/// </summary>
			public void WaitFor(string line, int times = 1)
			{
				var deadline = DateTime.UtcNow.AddSeconds(60);
				lock (output)
				{
					// Splitting on the text gives one more piece than it has occurrences. With
					// times = 2 and one occurrence, Length is 2, so the loop keeps waiting.
					while (output.ToString().Split(new[] { line }, StringSplitOptions.None).Length <= times)
					{
						Assert.True(DateTime.UtcNow < deadline, "no '" + line + "' in:\n" + output);
						// Wait releases the lock so the output callbacks can append. It wakes on a
						// pulse or after 500 ms, so the deadline is checked at least that often.
						Monitor.Wait(output, 500);
					}
				}
			}

			public void WaitForExit()
			{
				Assert.True(process.WaitForExit(60000), "the tray did not close:\n" + Log);
			}

			/// <summary>
			/// Opens a new TCP connection for each call, on the port read from the RpcServerInfo
			/// file, and closes it when call returns. Any RPC result must therefore be fully read
			/// inside call. Void RPCs are wrapped to return 0.
			/// </summary>
			public T Call<T>(string service, Func<TProtocol, T> call)
			{
				int port;
				Assert.True(new ThriftServerInfoFile(Path.Combine(appFolder, "RpcServerInfo")).TryReadPort(out port));
				using (var socket = new TcpClient("127.0.0.1", port) { ReceiveTimeout = 30000 })
				{
					// The multiplexed protocol adds the service name, such as "Management" or
					// "Testing", so the tray's server can route the call.
					return call(new TMultiplexedProtocol(new TBinaryProtocol(new TStreamTransport(socket.GetStream(), socket.GetStream())), service));
				}
			}

			public void Dispose()
			{
				int restarted;
				// a tray that the restarter started again names itself in the server info file
				if (new ThriftServerInfoFile(Path.Combine(appFolder, "RpcServerInfo")).TryReadPID(out restarted) && restarted != process.Id)
				{
					// Find returns null when that PID no longer exists, and ?. then skips the
					// Kill.
					Array.Find(Process.GetProcesses(), p => p.Id == restarted)?.Kill(); // it may have ended by itself
				}
				if (!process.HasExited)
				{
					process.Kill();
				}
				// Waits at most 10 seconds for the killed process to go away before releasing its
				// handle.
				process.WaitForExit(10000);
				process.Dispose();
			}
		}
	}
}
