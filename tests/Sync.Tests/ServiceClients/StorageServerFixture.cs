using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;

// The test classes run one after another: each starts stand-ins on ports picked free beforehand, trays and sync cores
// with timed waits, and the machine-wide updater marker is written by one of them.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Sync.Tests.ServiceClients
{
	/// <summary>
	/// Starts the storage-server stand-in (stubs/StorageServer) as a process on a free port of 127.0.0.1,
	/// serving one user, and stops it when the tests are done. Share it with IClassFixture.
	/// </summary>
	public sealed class StorageServerFixture : IDisposable
	{
		public const string UserEmail = "user@example.com";
		public const string UserPassword = "Passw0rd!";

		private static readonly Lazy<string> ServerDll = new Lazy<string>(BuildServer, LazyThreadSafetyMode.ExecutionAndPublication);

		private readonly int port;
		private Process process;

		public StorageServerFixture() : this(string.Empty)
		{
		}

		/// <param name="moreOptions">more options of the stand-in, e.g. "--update-version 2.0.0.0 --installer FILE"</param>
		internal StorageServerFixture(string moreOptions)
		{
			port = GetFreePort();
			BaseUri = new Uri("http://127.0.0.1:" + port + "/");
			Start(moreOptions);
		}

		/// <summary>The address the client's LocatorServiceBaseUri setting points at.</summary>
		public Uri BaseUri { get; private set; }

		/// <summary>Stops the stand-in and starts it again on its port with other options (with the same --data it keeps its state).</summary>
		internal void Restart(string moreOptions)
		{
			Dispose();
			Start(moreOptions);
		}

		private void Start(string moreOptions)
		{
			process = StartDotnet(string.Format("\"{0}\" --urls http://127.0.0.1:{1} --user {2} --password {3} {4}", ServerDll.Value, port, UserEmail, UserPassword, moreOptions));
			WaitUntilListening(port);
		}

		public void Dispose()
		{
			if (!process.HasExited)
			{
				process.Kill();
				process.WaitForExit(10000);
			}
			process.Dispose();
		}

		private static string BuildServer()
		{
			string project = Path.Combine(RepositoryRoot(), "stubs", "StorageServer");
			string outputFolder = Path.Combine(project, "bin", "Sync.Tests");
			using (var build = StartDotnet(string.Format("build \"{0}\" -o \"{1}\"", project, outputFolder)))
			{
				build.WaitForExit();
				if (build.ExitCode != 0)
				{
					throw new InvalidOperationException("Building the storage server stand-in failed.");
				}
			}
			string projectFile = Directory.GetFiles(project, "*.csproj").Single();
			return Path.Combine(outputFolder, Path.GetFileNameWithoutExtension(projectFile) + ".dll");
		}

		internal static string RepositoryRoot([CallerFilePath] string sourceFile = null)
		{
			// this file lies in tests/Sync.Tests/ServiceClients
			return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(sourceFile), "..", "..", ".."));
		}

		private static Process StartDotnet(string arguments)
		{
			var startInfo = new ProcessStartInfo("dotnet", arguments)
			{
				UseShellExecute = false,
				RedirectStandardOutput = true,
				RedirectStandardError = true,
			};
			var started = new Process { StartInfo = startInfo };
			started.Start();
			started.BeginOutputReadLine();
			started.BeginErrorReadLine();
			return started;
		}

		private void WaitUntilListening(int port)
		{
			var deadline = DateTime.UtcNow.AddSeconds(60);
			while (DateTime.UtcNow < deadline && !process.HasExited)
			{
				try
				{
					using (var client = new TcpClient())
					{
						client.Connect(IPAddress.Loopback, port);
						return;
					}
				}
				catch (SocketException)
				{
					Thread.Sleep(200);
				}
			}
			Dispose();
			throw new InvalidOperationException("The storage server stand-in did not start on port " + port + ".");
		}

		private static int GetFreePort()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}
	}
}
