using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Threading;
using System.Xml;
using Microsoft.Practices.Unity;
using Newtonsoft.Json;
using Sync.Desktop.Mac.Common;
using Sync.Desktop.Updater.Application.Core;
using Sync.Desktop.Updater.Common;
using Sync.Desktop.Updater.Common.Commands;
using Sync.Desktop.Updater.Common.Commands.SystemLevel;
using Sync.Desktop.Updater.Common.Dto;
using Sync.Desktop.Updater.Common.Entities;
using Sync.Desktop.Updater.Common.Impl;
using Sync.Tests.ServiceClients;
using Xunit;

namespace Sync.Tests.Updater
{
	/// <summary>
	/// The updater's commands from the command line to their result, through the updater program's own container;
	/// only the application's folders (/Applications/Sync.app, /Library/Application Support/Sync) lie in a temp folder.
	/// </summary>
	public class UpdaterCommandsTests : IDisposable
	{
		/// <summary>
		/// Loaded by name so that its non-public BuildContainer can be reached by reflection and
		/// its Location can be run under mono.
		/// </summary>
		private static readonly Assembly UpdaterProgram = Assembly.Load("Sync.Desktop.Mac.Updater");
		private static readonly byte[] Installer = Encoding.ASCII.GetBytes("installer package");

		/// <summary>
		/// The GUID in "N" format makes the root unique for each test instance, so records and
		/// downloads never carry over between tests.
		/// </summary>
		private readonly string root = Path.Combine(Path.GetTempPath(), "Sync.Tests.Updater-" + Guid.NewGuid().ToString("N"));
		private readonly TestApplicationInfoProvider applicationInfo;
		/// <summary>
		/// The scripts written by WriteRecorder create this file, so its existence shows that a
		/// started program has run.
		/// </summary>
		private readonly string record;

		public UpdaterCommandsTests()
		{
			applicationInfo = new TestApplicationInfoProvider(root);
			record = Path.Combine(root, "record.txt");
			// the updater's app bundle, whose copy the hand-off starts: here it records its arguments
			WriteRecorder(Path.Combine(applicationInfo.GetApplicationFolderPath(), "Contents", "Resources", "Sync-Updater.app", "Contents", "MacOS", "Sync-Updater"));
		}

		public void Dispose()
		{
			// The recursive delete removes the bundle, the downloads, the client infos and the
			// record together.
			Directory.Delete(root, true);
		}

		[Fact]
		public void CheckAndInstallUpdate_NewerSignedManifest_DownloadsInstallerAndStartsUpdaterCopyWithInstallUpdate()
		{
			using (var server = StartStandInOfferingUpdate())
			{
				WriteClientUpdateInfo(server.BaseUri + "v1.0");
				Run("/Command:CheckAndInstallUpdate");
			}

			// The updater stores the download under the Updates folder, in Downloads, keeping the
			// installer's name.
			var downloaded = Path.Combine(applicationInfo.GetUpdatesFolderPath(), "Downloads", "Sync-2.0.pkg");
			Assert.Equal(Installer, File.ReadAllBytes(downloaded));
			// Run executes the updater in this process, so the copy it starts should wait for this
			// test's own process ID; the recorded arguments are parsed back and compared by
			// equality.
			var expected = new InstallUpdateCommand
			{
				Installer = new ProcessStartParameters("/usr/sbin/installer", "-pkg \"" + downloaded + "\" -target /"),
				WaitForProcessToExit = Process.GetCurrentProcess().Id
			};
			Assert.Equal(expected, UpdaterCommand.ParseCommandLine(WaitForRecord()));
		}

		[Fact]
		public void CheckAndInstallUpdate_ManifestSignedWithAnotherKey_IsRefused()
		{
			using (var server = StartStandInOfferingUpdate())
			using (var proxy = new TamperingProxy(server.BaseUri, new RSACryptoServiceProvider(2048), Installer))
			{
				WriteClientUpdateInfo(proxy.BaseUri + "v1.0");
				Assert.Throws<CryptographicException>(() => Run("/Command:CheckAndInstallUpdate"));
			}

			// The refusal comes before any download, so no Downloads folder is created and no
			// hand-off is recorded.
			Assert.False(Directory.Exists(Path.Combine(applicationInfo.GetUpdatesFolderPath(), "Downloads")));
			Assert.False(File.Exists(record));
		}

		[Fact]
		public void CheckAndInstallUpdate_InstallerHashMismatch_IsRefused()
		{
			using (var server = StartStandInOfferingUpdate())
			using (var proxy = new TamperingProxy(server.BaseUri, null, Encoding.ASCII.GetBytes("tampered package")))
			{
				WriteClientUpdateInfo(proxy.BaseUri + "v1.0");
				var error = Assert.Throws<ApplicationException>(() => Run("/Command:CheckAndInstallUpdate"));
				Assert.Equal("Downloaded update does not match the manifest.", error.Message);
			}

			Assert.False(File.Exists(record));
		}

		[Theory]
		[InlineData(false, "started-after-update")]
		[InlineData(true, "started-when-update-fails")]
		public void RestartAfterUpdate_StartsTheApplicationOrTheBackupWhenTheUpdateTimedOut(bool timedOutMarker, string expected)
		{
			// One script stands for both start targets, so only the argument it records shows
			// which one was started.
			var open = WriteRecorder(Path.Combine(root, "open"));
			if (timedOutMarker)
			{
				// A negative timeout of one minute puts the running update's deadline in the past,
				// which makes this the timed-out case; without the marker, the StartAfterUpdate
				// target is expected.
				new RunningUpdateManager(applicationInfo).SetRunningUpdateInfo(new ProcessStartParameters(open), TimeSpan.FromMinutes(-1));
			}

			Run("/Command:RestartAfterUpdate", "/StartAfterUpdate.FilePath:" + open, "/StartAfterUpdate.Arguments:started-after-update",
				"/StartWhenUpdateFails.FilePath:" + open, "/StartWhenUpdateFails.Arguments:started-when-update-fails");

			Assert.Equal(new[] { expected }, WaitForRecord());
		}

		[Fact]
		public void UnknownCommand_FailsWithExitCode1()
		{
			// A real mono process is needed because only a process has an exit code; standard
			// output is read to its end before WaitForExit, so the child cannot block on a full
			// pipe.
			var startInfo = new ProcessStartInfo("mono", "\"" + UpdaterProgram.Location + "\" /Command:NoSuchCommand") { UseShellExecute = false, RedirectStandardOutput = true };
			using (var updater = Process.Start(startInfo))
			{
				updater.StandardOutput.ReadToEnd();
				updater.WaitForExit();
				Assert.Equal(1, updater.ExitCode);
			}
		}

		private void Run(params string[] commandLine)
		{
			var buildContainer = UpdaterProgram.GetType("Sync.Desktop.Mac.Updater.MainClass").GetMethod("BuildContainer", BindingFlags.NonPublic | BindingFlags.Static);
			// Building the container through the program's own method means the test uses exactly
			// the updater's registrations.
			using (var container = (IUnityContainer)buildContainer.Invoke(null, null))
			{
				// Registering the provider after the build and before Resolve overrides it, so
				// every path resolves under root.
				container.RegisterInstance<IApplicationInfoProvider>(applicationInfo);
				container.Resolve<IUpdaterApplication>().ExecuteCommand(UpdaterCommand.ParseCommandLine(commandLine));
			}
		}

		/// <summary>The stand-in, offering version 2.0.0.0 with the installer Sync-2.0.pkg.</summary>
		private StorageServerFixture StartStandInOfferingUpdate()
		{
			var installerFile = Path.Combine(root, "Sync-2.0.pkg");
			File.WriteAllBytes(installerFile, Installer);
			return new StorageServerFixture("--update-version 2.0.0.0 --installer \"" + installerFile + "\"");
		}

		private void WriteClientUpdateInfo(string updateServiceUrl)
		{
			// CreateDirectory also returns a folder that already exists.
			var folder = Directory.CreateDirectory(applicationInfo.GetClientUpdateInfosStoragePath()).FullName;
			var info = new ClientUpdateInfo(Guid.NewGuid(), StorageServerFixture.UserEmail, updateServiceUrl, 1, DateTime.UtcNow);
			// There is one JSON file per client, named by its ID; its update-service URL tells the
			// updater which server to ask.
			File.WriteAllText(Path.Combine(folder, info.ClientID + ".json"), JsonConvert.SerializeObject(info.ToDto()));
		}

		/// <summary>A program that writes its arguments, one a line, to the record file.</summary>
		private string WriteRecorder(string path)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			// printf writes each argument on its own line; the script writes a .tmp file first and
			// then moves it, so the record only appears once complete and WaitForRecord never
			// reads half a file.
			File.WriteAllText(path, string.Format("#!/bin/sh\nprintf '%s\\n' \"$@\" > '{0}.tmp' && mv '{0}.tmp' '{0}'\n", record));
			// The script must be executable to be started directly.
			Process.Start("chmod", "+x \"" + path + "\"").WaitForExit();
			return path;
		}

		private string[] WaitForRecord()
		{
			// Polls up to 100 times every 100 ms, about 10 s; if the file is still missing,
			// ReadAllLines throws FileNotFoundException and the test fails.
			for (var i = 0; i < 100 && !File.Exists(record); i++)
			{
				Thread.Sleep(100);
			}
			return File.ReadAllLines(record);
		}

		/// <summary>The Mac application's folders, moved into the test's folder.</summary>
		private class TestApplicationInfoProvider : MacApplicationInfoProvider
		{
			private readonly string root;

			public TestApplicationInfoProvider(string root)
			{
				this.root = root;
			}

			public override string GetApplicationFolderPath()
			{
				return Path.Combine(root, "Applications", "Sync.app");
			}

			public override string GetUpdatesFolderPath()
			{
				return Path.Combine(root, "Application Support", "Sync", "Updates");
			}

			public override string GetClientUpdateInfosStoragePath()
			{
				return Path.Combine(root, "Application Support", "Sync", "Clients");
			}
		}

		/// <summary>
		/// Passes the stand-in's manifest on, asking for it under the proxy's own address so that it names the proxy as
		/// the installer's source, signed anew with <c>resigningKey</c> where one is given; serves <c>installer</c> as the
		/// installer.
		/// </summary>
		private sealed class TamperingProxy : IDisposable
		{
			private readonly HttpListener listener = new HttpListener();

			public TamperingProxy(Uri standIn, AsymmetricAlgorithm resigningKey, byte[] installer)
			{
				// Port 0 lets the OS pick a free port; the probe is stopped so that the
				// HttpListener can bind it.
				var probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				var host = "127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
				BaseUri = "http://" + host + "/";
				listener.Prefixes.Add(BaseUri);
				listener.Start();
				// The serving loop runs on the thread pool and ends when GetContext throws after
				// the listener is closed.
				ThreadPool.QueueUserWorkItem(state =>
				{
					try
					{
						while (true)
						{
							var context = listener.GetContext();
							// Every path other than the manifests gets the given installer bytes.
							var body = installer;
							if (context.Request.Url.AbsolutePath == "/v1.0/manifests")
							{
								var request = (HttpWebRequest)WebRequest.Create(new Uri(standIn, context.Request.Url.PathAndQuery));
								request.Host = host;
								var manifest = new XmlDocument();
								using (var response = request.GetResponse())
								{
									manifest.Load(response.GetResponseStream());
								}
								if (resigningKey != null)
								{
									manifest.DocumentElement.RemoveChild(manifest.GetElementsByTagName("Signature")[0]);
									var signedXml = new SignedXml(manifest) { SigningKey = resigningKey };
									// An empty URI references the whole document; the enveloped
									// transform leaves the Signature element out of the digest, so
									// appending it afterwards keeps the signature valid.
									var reference = new Reference { Uri = string.Empty };
									reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
									signedXml.AddReference(reference);
									signedXml.ComputeSignature();
									// ImportNode brings the signature element into this document
									// so that it can be appended.
									manifest.DocumentElement.AppendChild(manifest.ImportNode(signedXml.GetXml(), true));
								}
								body = Encoding.UTF8.GetBytes(manifest.OuterXml);
							}
							context.Response.OutputStream.Write(body, 0, body.Length);
							context.Response.Close();
						}
					}
					catch (Exception)
					{
						// closed by Dispose
					}
				});
			}

			public string BaseUri { get; private set; }

			public void Dispose()
			{
				// Closing the listener makes the pending GetContext throw, which stops the serving
				// loop.
				listener.Close();
			}
		}
	}
}
