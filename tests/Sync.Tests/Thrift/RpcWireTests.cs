/*
 * Runs the RPC server inside a SyncCore signed in to a storage-server fixture. The constructor
 * adjusts the core's application settings, registers in its Unity container the shell, dialog,
 * login, file-info, notification and RPC server types, and then starts the shell manager, the TCP
 * server and its extended API. A socket client reads the port from RpcServerInfo in the core's
 * data folder. Each test drives the Sync or Management service through multiplexed binary clients
 * and checks the result on the wire and, where needed, through the core's own services or the
 * storage client. The storage fixture is built once per class through IClassFixture; the core,
 * server and socket are built per test and torn down in Dispose.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Microsoft.Practices.Unity;
using Sync.Common.Entities;
using Sync.Common.Entities.FileSystem;
using Sync.Common.ServiceClients.Common;
using Sync.Common.ServiceClients.PodAuth;
using Sync.Common.Utils.Extensions;
using Sync.Desktop.Core.Application;
using Sync.Desktop.Core.Application.Impl;
using Sync.Desktop.Core.Application.Shell;
using Sync.Desktop.Core.Application.Shell.Impl;
using Sync.Desktop.Core.Common.Services;
using Sync.Desktop.Core.Common.Unity;
using Sync.Desktop.Core.Configuration;
using Sync.Desktop.Core.Storage;
using Sync.Desktop.Core.Storage.Impl;
using Sync.Desktop.Common.UI.Dialogs;
using Sync.Desktop.Core.Thrift.Common;
using Sync.Desktop.Core.Thrift.Common.Gen;
using Sync.Desktop.Core.Thrift.Common.Notifications;
using Sync.Desktop.Core.Thrift.Server;
using Sync.Desktop.Core.Thrift.Server.Impl;
using Sync.Desktop.Core.Thrift.Server.Impl.Configuration;
using Sync.Desktop.Mac;
using Sync.Desktop.Mac.Impl;
using Sync.Desktop.Mac.Utils;
using Sync.Server.WebServices.StorageService.Client.StorageService;
using Sync.Tests.ServiceClients;
using Sync.Tests.SyncJobs;
using Thrift.Protocol;
using Thrift.Transport;
using Xunit;
using FileTransferStatus = Sync.Desktop.Core.Thrift.Common.Gen.FileTransferStatus;
using Path = System.IO.Path;

namespace Sync.Tests.Thrift
{
	/// <summary>
	/// The calls a plug-in makes, over the wire: a sync core signed in to the storage-server stand-in, the TCP server
	/// registered and started as the tray application registers and starts it (the tray's own processors providers), and
	/// clients of the generated code multiplexed under the service names.
	/// </summary>
	public class RpcWireTests : IClassFixture<RpcWireTests.SharingServer>, IDisposable
	{
		/// <summary>
		/// Built per test on the shared storage fixture, so every test starts from a new core, data
		/// folder and sync folder.
		/// </summary>
		private readonly SyncCore core;
		/// <summary>
		/// The singleton resolved from the container; Dispose stops this same instance.
		/// </summary>
		private readonly IRpcServer<TcpThriftServerConfiguration> server;
		private readonly TcpClient socket = new TcpClient();
		private readonly TProtocol protocol;
		/// <summary>
		/// Set by the shutdown manager's ApplicationCloseRequested handler; the shutdown test waits
		/// on it.
		/// </summary>
		private readonly ManualResetEventSlim closeRequested = new ManualResetEventSlim();

		public RpcWireTests(SharingServer sharing)
		{
			// The class fixture is shared by every test of the class; the fixture's server serves
			// all of them.
			StorageServerFixture storage = sharing.Server;
			core = new SyncCore(storage);
			// the settings the tray is started with: the TCP server on, the web sign-in addresses, the default customization
			ApplicationSettings settings = core.Resolve<IApplicationSettingsManager>().GetSettings();
			settings.EnableTcpServer = true;
			settings.UnifiedLoginPageUri = new Uri(storage.BaseUri, "signin");
			settings.UnifiedLoginRedirectUri = new Uri(storage.BaseUri, "signin/done/");
			settings.UnifiedLoginClientId = "sync-desktop";
			settings.CustomizationID = Sync.Desktop.Resources.CommonResources.CustomizationID;
			// the registrations of MacTrayApplicationUnityContainerFactory that the RPC server and its processors need
			core.Container
				.RegisterTypeAsSingleton<IApplicationShutdownManager, MacTrayApplicationShutdownManager>()
				.RegisterTypeAsSingleton<IShellManager, ShellManager>()
				.RegisterTypeAsSingleton<IUnlinkerWithLocalDataRemoval, UnlinkerWithLocalDataRemoval>()
				.RegisterTypeAsSingleton<ISyncFolderManager, MacSyncFolderManager>()
				.RegisterTypeAsSingleton<IDialogManager, MacDialogManager>()
				.RegisterTypeAsSingleton<IApplicationLoginService, ApplicationLoginService>()
				.RegisterTypeAsSingleton<ClientFileInfoManager>()
				.RegisterType<IClientFileInfoManager, ClientFileInfoManager>()
				.RegisterType<IFileVersionsProvider, ClientFileInfoManager>()
				.RegisterTypeAsSingleton<ICookieRemovalService, MacCookieRemovalService>()
				.RegisterTypeAsSingleton<IDiagnosticService, MacTrayDiagnosticService>()
				.RegisterType(typeof(IManagementServiceHandlerProcessorsProvider), typeof(MacTrayApplicationShutdownManager).Assembly.GetType("Sync.Desktop.Mac.Impl.MacManagementServiceHandlerProcessorsProvider"), new ContainerControlledLifetimeManager())
				.RegisterType(typeof(ISyncServiceHandlerProcessorsProvider), typeof(MacTrayApplicationShutdownManager).Assembly.GetType("Sync.Desktop.Mac.Impl.MacSyncServiceHandlerProcessorsProvider"), new ContainerControlledLifetimeManager())
				.RegisterTypeAsSingleton<ITcpThriftServerConfigurationProvider, TcpThriftServerConfigurationProvider>()
				.RegisterTypeAsSingleton<ITcpThriftServiceNotificationManager, MacThriftServiceNotificationManager>()
				.RegisterTypeAsSingleton<IRpcServer<TcpThriftServerConfiguration>, TcpThriftServer>()
				.RegisterType<ISyncServiceHandler, SyncServiceHandler>()
				.RegisterType<IManagementServiceHandler, ManagementServiceHandler>()
				.RegisterType<ITestingServiceHandler, TestingServiceHandler>();
			((MacTrayApplicationShutdownManager)core.Resolve<IApplicationShutdownManager>()).ApplicationCloseRequested += (sender, args) => closeRequested.Set();

			// the registered client and the sign-in service client, as the application sets them before it starts the
			// shell manager and the extended API
			core.Resolve<IClientInfoManager>().SetAsCurrent(new Sync.Common.Entities.Client(Guid.NewGuid(), "desktop", "1.0.0.0", "host", "model", "mac", "10"));
			// Points the sign-in service client at the fixture's base address, with a one-minute
			// timeout.
			core.Resolve<IPodAuthServiceClientConfigurator>().Configure(new ServiceClientConfiguration(storage.BaseUri, TimeSpan.FromMinutes(1), "desktop"));
			((IService)core.Resolve<IShellManager>()).Start();

			server = core.Resolve<IRpcServer<TcpThriftServerConfiguration>>();
			((IService)server).Start();
			// The extended API is started only after the shell manager and the server have been
			// started.
			server.StartExtendedApi();

			int port;
			// The port is read from the info file in the core's data folder; construction fails if
			// the file is missing.
			Assert.True(new ThriftServerInfoFile(Path.Combine(core.DataFolder, "RpcServerInfo")).TryReadPort(out port));
			socket.Connect("127.0.0.1", port);
			// A 30-second receive timeout turns a reply that never comes into a failure instead of
			// a hang.
			socket.ReceiveTimeout = 30000;
			protocol = new TBinaryProtocol(new TStreamTransport(socket.GetStream(), socket.GetStream()));
		}

		public void Dispose()
		{
			// Teardown runs in reverse: the client socket, the RPC server, the shell manager, then
			// the core.
			socket.Close();
			((IService)server).Stop();
			((IService)core.Resolve<IShellManager>()).Stop();
			core.Dispose();
		}

		[Fact]
		public void MailAttachmentUploadsIntoTheFolderMadeForTheMessage()
		{
			var sync = new SyncService.Client(new TMultiplexedProtocol(protocol, "Sync"));
			string file = Path.Combine(core.DataFolder, "report.txt");
			// The file is written in the data folder, outside the sync folder, so only the
			// attachment call can upload it.
			File.WriteAllText(file, "attached");

			// The server picks the folder name and returns it; the upload target is built from
			// that returned name.
			string folder = sync.createServerFolderForMailMessageAttachments("Quarterly report");
			// The call passes the file's size, its SHA-256 as lowercase hex and the current UTC
			// time as a Unix timestamp.
			var transfer = sync.beginUploadMailAttachment(file, folder + "/report.txt", new FileInfo(file).Length, Sha256(file), DateTime.UtcNow.DateTimeToUnixTimeStamp());

			// The expected server path is the user's attachments folder with the returned folder
			// name appended.
			ServerPath folderPath = ServerPath.CreateAttachmentsFolderPath(core.UserID).Append(folder);
			Assert.Equal(folderPath.Append("report.txt").ToString(), transfer.TargetPath);
			// The upload runs in the background, so the transfer status is polled until it reads
			// Done.
			Assert.True(SyncCore.Eventually(() => sync.getFileTransferInfo(transfer.ID).Status == FileTransferStatus.Done));
			using (var listing = core.Resolve<IStorageServiceClient>().BeginGetFolderEntries(folderPath))
			{
				// The listing comes in batches, which are flattened before the file name is looked
				// for.
				Assert.Contains("report.txt", listing.Result.Data.SelectMany(b => b).Select(e => e.ServerPath.Name));
			}
		}

		[Fact]
		public void MailAttachmentTransferInfoCountsTheUploadedBytes()
		{
			var sync = new SyncService.Client(new TMultiplexedProtocol(protocol, "Sync"));
			string file = Path.Combine(core.DataFolder, "notes.txt");
			File.WriteAllText(file, "attached notes");

			string folder = sync.createServerFolderForMailMessageAttachments("Notes");
			var transfer = sync.beginUploadMailAttachment(file, folder + "/notes.txt", new FileInfo(file).Length, Sha256(file), DateTime.UtcNow.DateTimeToUnixTimeStamp());

			Assert.True(SyncCore.Eventually(() => sync.getFileTransferInfo(transfer.ID).Status == FileTransferStatus.Done));
			// The transfer ID travels as a string and is parsed back into a Guid to find the
			// core's own transfer record.
			var info = core.Resolve<IFileTransferManager>().FindFileTransfer(new Guid(transfer.ID));
			// Total bytes only has to be at least the file's length; the last check needs every
			// counted byte to have been transferred.
			Assert.True(info.TotalBytes >= new FileInfo(file).Length);
			Assert.Equal(info.TotalBytes, info.TransferedBytes);
		}

		[Fact]
		public void ShutdownAndRestartReturnAndCloseTheApplication()
		{
			var management = new ManagementService.Client(new TMultiplexedProtocol(protocol, "Management"));

			// shutdown raises ApplicationCloseRequested, and the event is waited on for up to 30
			// seconds.
			management.shutdown();
			Assert.True(closeRequested.Wait(TimeSpan.FromSeconds(30)));

			// the application is already closing: the restart is not done, but the call returns and the connection goes on
			management.restart();
			// A Sync call after restart proves the connection is still served while the
			// application is closing.
			Assert.Equal(core.SyncFolder, new SyncService.Client(new TMultiplexedProtocol(protocol, "Sync")).getSyncFolder());
		}

		[Fact]
		public void ShellItemPageUrlIsEmptyForAnActionNotAllowedAndAnAddressForAnAllowedOne()
		{
			var sync = new SyncService.Client(new TMultiplexedProtocol(protocol, "Sync"));
			string file = Path.Combine(core.SyncFolder, "page.txt");
			File.WriteAllText(file, "page");
			// The file must be synced before its shell info is read; Describe supplies the failure
			// message.
			Assert.True(SyncCore.Eventually(() => core.Item(file).IsSynced), core.Describe(file));
			// This checks the precondition that internal sharing is not an available action for
			// this item.
			Assert.False(sync.getShellItemInfo(file).AvailableActions.CanShareInternally);

			// A disallowed action gives an empty string rather than an error.
			Assert.Equal(string.Empty, sync.getShellItemPageUrl(file, ItemPageAction.ShareInternally));
			// An allowed action gives an address carrying the command for that action.
			Assert.Contains("command=ShowVersions", sync.getShellItemPageUrl(file, ItemPageAction.ShowVersions));
		}

		[Fact]
		public void FolderSharedWithTheUserIsLinkedIntoTheSyncFolderWithItsFiles()
		{
			var sync = new SyncService.Client(new TMultiplexedProtocol(protocol, "Sync"));
			var storage = core.Resolve<IStorageServiceClient>();
			// Single requires exactly one permission, namely the folder the fixture shares with
			// the user.
			ServerPath shared = storage.GetPermissions().Data.Single().Path;
			byte[] plan = Encoding.UTF8.GetBytes("plan");
			// The file's hash is the SHA-256 of the same bytes that are uploaded, so the server
			// accepts the content.
			var info = new ServerFileInfo(shared.Append("plan.txt"), false, DateTime.UtcNow, plan.Length, FileHash.CreateFromString(Sha256(plan)), 0);
			// The upload is done directly on the server, so the file exists before the folder is
			// linked.
			Assert.True(storage.UploadFile(info, new MemoryStream(plan), null, null, CancellationToken.None).Data.IsCompleted);

			sync.linkSharedFolder(shared.ToString());

			// the link's event is taken in and the shared folder's files come down: the client stays online
			string file = Path.Combine(core.SyncFolder, shared.Name, "plan.txt");
			// The linked folder appears in the sync folder under the shared folder's name; the
			// wait lasts until the file's content has come down.
			Assert.True(SyncCore.Eventually(() => File.ReadAllText(file) == "plan"), core.Describe(file));
		}

		[Fact]
		public void RefusedMappingsAndASyncIssueReachTheCallerUnderTheNamesTheCodeSet()
		{
			var sync = new SyncService.Client(new TMultiplexedProtocol(protocol, "Sync"));
			var management = new ManagementService.Client(new TMultiplexedProtocol(protocol, "Management"));

			// a folder of the sync folder's server path, mapped to a new local folder: it exists in a mapping already
			string local = Path.Combine(core.DataFolder, "Elsewhere");
			// The local folder exists, so the refusal comes from the server path already being
			// mapped, not from the local side.
			Directory.CreateDirectory(local);
			var conflict = Assert.Throws<CouldNotCreateMappingException>(() => sync.createMapping(new MappingInfo { LocalPath = local, RelativeEffectiveServerFolderPath = "filesync/Elsewhere" }));
			Assert.Equal(CouldNotCreateMappingReason.FolderAlreadyExists, conflict.Reason);
			// a local folder that can't be read or written
			var unreadable = Assert.Throws<CouldNotCreateMappingException>(() => sync.createMapping(new MappingInfo { LocalPath = "/nonexistent/Elsewhere", RelativeEffectiveServerFolderPath = "documents" }));
			Assert.Equal(CouldNotCreateMappingReason.PathHasReadWritePermissionProblems, unreadable.Reason);

			// a folder renamed for a name conflict, as the engine reports it
			string renamed = Path.Combine(core.SyncFolder, "Plans(2)");
			// The issue is reported straight to the tracking service, without any real conflict on
			// disk.
			core.Resolve<Sync.Desktop.Core.Common.SyncIssues.ISyncIssuesTrackingService>().ReportSyncIssue(Sync.Desktop.Core.Common.SyncIssues.SyncIssueTypes.FolderNameConflict,
				new Sync.Desktop.Core.Common.SyncIssues.AffectedItemInfo(LocalPath.Create(renamed)));
			// Exactly one issue must come back, with the wire enum value matching the reported
			// type.
			Assert.Equal(SyncIssueTypes.FolderNameConflict, Assert.Single(management.getSyncIssueList()).IssueType);
			// The report is written to a file whose path is returned; its text must hold the
			// conflict's explanation.
			Assert.Contains("two or more folders with the same name", File.ReadAllText(management.saveCurrentIssuesReportToFile()));
		}

		private static string Sha256(string file)
		{
			// The whole file is read into memory and hashed.
			return Sha256(File.ReadAllBytes(file));
		}

		private static string Sha256(byte[] content)
		{
			using (var sha = SHA256.Create())
			{
				// Each byte becomes two lowercase hex digits, for example 0x0A gives "0a", so a
				// hash is 64 characters long.
				return string.Concat(sha.ComputeHash(content).Select(b => b.ToString("x2")));
			}
		}

		/// <summary>The storage-server stand-in with a folder that a second user shares with the served user.</summary>
		public sealed class SharingServer : IDisposable
		{
			public SharingServer()
			{
				// The argument has the fixture start with a shared folder, which the linking test
				// reads through the user's permissions.
				Server = new StorageServerFixture("--share documents/Project");
			}

			public StorageServerFixture Server { get; private set; }

			public void Dispose()
			{
				// Runs once, after every test of the class has finished.
				Server.Dispose();
			}
		}
	}
}
