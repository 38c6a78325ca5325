/*
 * Starts the desktop application service through a Unity container built the way the tray builds
 * it. It then checks, against the shared StorageServerFixture server, what a first start, an
 * accepted or refused stored token, Stop and both kinds of unlink leave behind. Each test instance
 * has its own temp root holding the data and sync folders. CreateContainer records every
 * container, so Dispose can stop its service, dispose it and then delete the root. StartSyncing
 * chains SignIn, which fetches a token and replaces userID and organizationID, then StoreUser,
 * which saves those values through a throwaway container, then a fresh start that Eventually polls
 * until sync is enabled.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Practices.Unity;
using Newtonsoft.Json.Linq;
using Sync.Common.Entities;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Entities.Identities;
using Sync.Common.Utils.Settings;
using Sync.Desktop.Core.Application;
using Sync.Desktop.Core.Application.Entities;
using Sync.Desktop.Core.Application.Impl;
using Sync.Desktop.Core.Application.Shell;
using Sync.Desktop.Core.Application.Shell.Impl;
using Sync.Desktop.Core.Common.Diagnostics;
using Sync.Desktop.Core.Common.Interprocess;
using Sync.Desktop.Core.Common.IO;
using Sync.Desktop.Core.Common.Services;
using Sync.Desktop.Core.Common.Unity;
using Sync.Desktop.Core.Configuration;
using Sync.Desktop.Core.Configuration.Impl.Local;
using Sync.Desktop.Core.Indexer.Local.Impl.Watchers;
using Sync.Desktop.Core.Items;
using Sync.Desktop.Core.Notification;
using Sync.Desktop.Core.Notification.Impl;
using Sync.Desktop.Core.Thrift.Common;
using Sync.Desktop.Core.Thrift.Server;
using Sync.Desktop.Core.Thrift.Server.Impl;
using Sync.Desktop.Core.Thrift.Server.Impl.Configuration;
using Sync.Server.WebServices.StorageService.Client.MessageBus;
using Sync.Server.WebServices.Websocket;
using Sync.Server.WebServices.StorageService.Client.StorageService;
using Sync.Tests.ServiceClients;
using Sync.Tests.StorageClient;
using Sync.Tests.SyncJobs;
using Xunit;
using Path = System.IO.Path;

namespace Sync.Tests.Application
{
	/// <summary>
	/// The application service as the tray application starts it: the container of UnityContainerFactory with the
	/// platform registrations that the tray adds, settings read from command-line style arguments that point at a temp
	/// application folder and at the storage-server stand-in, then Initialize() and Start().
	/// </summary>
	public class ApplicationStartTests : IClassFixture<StorageServerFixture>, IDisposable
	{
		/// <summary>
		/// xUnit creates this fixture once and hands the same instance to every test in the class,
		/// while the class itself is built anew for each test.
		/// </summary>
		private readonly StorageServerFixture server;
		/// <summary>
		/// A new GUID per instance, and xUnit builds a new instance per test, so no two tests share
		/// a root. The "N" format gives 32 hex digits with no dashes.
		/// </summary>
		private readonly string root = Path.Combine(Path.GetTempPath(), "app-start-" + Guid.NewGuid().ToString("N"));
		/// <summary>
		/// Every container from CreateContainer, which Dispose later stops and disposes.
		/// </summary>
		private readonly List<IUnityContainer> containers = new List<IUnityContainer>();
		/// <summary>
		/// Random until SignIn swaps in the identity the server reports. StoreUser saves whichever
		/// value is current, so a test that stores a token without SignIn saves this random user.
		/// </summary>
		private GuidIdentity userID = new GuidIdentity(Guid.NewGuid());
		/// <summary>
		/// Likewise 1 until SignIn reads organization_id from the token response.
		/// </summary>
		private int organizationID = 1;

		public ApplicationStartTests(StorageServerFixture server)
		{
			this.server = server;
			Directory.CreateDirectory(root);
		}

		/// <summary>
		/// Same path as the /ApplicationFolderPath argument and the Settings default "data", so the
		/// assertions and the client agree whichever of the two the settings manager uses.
		/// </summary>
		private string DataFolder
		{
			get { return Path.Combine(root, "data"); }
		}

		private string SyncFolder
		{
			get { return Path.Combine(root, "Sync"); }
		}

		[Fact]
		public void AFirstStartWaitsForCredentialsThenAPasswordSignInTakesTheClientToSync()
		{
			// Nothing is stored under the root yet, so the client has no user to sign in with.
			var application = CreateContainer().Resolve<IDesktopApplicationService>();

			application.Initialize();
			application.Start();

			// Checked right after Start with no polling, so the test relies on Start having
			// reached this state by the time it returns.
			Assert.Equal(new ApplicationStateInfo(ApplicationState.Registering, ApplicationSubstate.WaitingForCredentials), application.StateInfo);
			Assert.True(File.Exists(Path.Combine(DataFolder, "Configuration.db")));

			// Login runs on a worker thread so this thread is free to poll the state below instead
			// of blocking on the call.
			Task.Run(() => application.Login(PodConfigurationKey.ByUserEmail(StorageServerFixture.UserEmail),
				new PasswordCredentials(StorageServerFixture.UserEmail, StorageServerFixture.UserPassword), false, null));

			// The message carries the state seen when the assertion runs, showing where the client
			// got to if the 60 second default runs out.
			Assert.True(Eventually(() => application.StateInfo.Substate == ApplicationSubstate.SyncEnabled), "state: " + application.StateInfo);
		}

		[Fact]
		public void AStoredTokenThatIsAcceptedTakesTheClientPastLoginToSyncUntilStopped()
		{
			// StartSyncing has already asserted SyncEnabled, so Stop is called on a client that is
			// syncing.
			var application = StartSyncing().Resolve<IDesktopApplicationService>();

			application.Stop();

			// Read at once after Stop returns, with no polling.
			Assert.Equal(ApplicationState.Stopping, application.StateInfo.State);
		}

		[Fact]
		public void AStoredTokenThatIsRefusedSendsTheClientBackToWaitForCredentials()
		{
			// A token the server never issued, stored with the random userID because SignIn is
			// skipped.
			StoreUser("refused-token");
			var application = CreateContainer().Resolve<IDesktopApplicationService>();
			var loginErrors = new List<LoginError>();
			// Subscribed before Initialize and Start so an error raised during Start is recorded.
			application.LoginFailed += (sender, e) => loginErrors.Add(e.Error);

			application.Initialize();
			application.Start();

			Assert.Equal(new ApplicationStateInfo(ApplicationState.Registering, ApplicationSubstate.WaitingForCredentials), application.StateInfo);
			// Assert.Single fails unless exactly one error was raised.
			Assert.Equal(LoginError.AuthenticationFailed, Assert.Single(loginErrors));
		}

		[Fact]
		public void UnlinkKeepingLocalDataStopsTheClientAndDeletesItsDataFolderOnly()
		{
			// The file exists before the client starts, so it already lies in the sync folder the
			// client takes over.
			Directory.CreateDirectory(SyncFolder);
			File.WriteAllText(Path.Combine(SyncFolder, "notes.txt"), "mine");
			var container = StartSyncing();

			container.Resolve<IUnlinkerWithLocalDataRemoval>().UnlinkAndKeepLocalData();

			Assert.Equal(ApplicationState.Stopping, container.Resolve<IDesktopApplicationService>().StateInfo.State);
			Assert.False(Directory.Exists(DataFolder));
			Assert.Equal("mine", File.ReadAllText(Path.Combine(SyncFolder, "notes.txt")));
		}

		[Fact]
		public void UnlinkRemovingLocalDataDeletesTheSyncFolderWithWhatItHoldsAndTheDataFolder()
		{
			string file = Path.Combine(SyncFolder, "docs", "notes.txt");
			Directory.CreateDirectory(Path.GetDirectoryName(file));
			File.WriteAllText(file, "mine");
			var container = StartSyncing();
			// Waits for the client to map the local file to an item, so the unlink below runs with
			// that file known to it rather than before the client has seen it.
			Assert.True(Eventually(() => container.Resolve<IItemManager>().FindItemMappedLocally(LocalPath.Create(file)) != null), "no item for " + file);

			container.Resolve<IUnlinkerWithLocalDataRemoval>().UnlinkAndRemoveLocalData();

			Assert.False(Directory.Exists(SyncFolder));
			Assert.False(Directory.Exists(DataFolder));
		}

		[Fact]
		public void UnlinkRemovingLocalDataRemovesTheMappedFilesWhenTheUserHasFilesInAFolderNotMappedHere()
		{
			string file = Path.Combine(SyncFolder, "notes.txt");
			Directory.CreateDirectory(SyncFolder);
			File.WriteAllText(file, "mine");
			ServerPath elsewhere;
			// A second client, disposed before this test's client starts, so its upload is already
			// on the server when this client begins syncing.
			using (var other = new SyncCore(server)) // another device of the user puts a file in Documents
			{
				// A fresh GUID in the name keeps each run's upload distinct on the shared fixture
				// server.
				elsewhere = ServerPath.CreateTopLevelFolderPath(other.UserID, TopLevelFoldersName.Documents).Append("report-" + Guid.NewGuid().ToString("N") + ".txt");
				byte[] content = Encoding.UTF8.GetBytes("elsewhere");
				// Fails at once unless the upload's result reports that it completed.
				Assert.True(other.Resolve<IStorageServiceClient>().UploadFile(StorageClientTests.FileInfo(elsewhere, content), new MemoryStream(content), null, null, CancellationToken.None).Data.IsCompleted);
			}
			var container = StartSyncing();
			var items = container.Resolve<IItemManager>();
			// Waits for both items: the local file mapped here and the uploaded one. The uploaded
			// one is looked up under the file space of userID, which SignIn set inside
			// StartSyncing.
			Assert.True(Eventually(() => items.FindItemMappedLocally(LocalPath.Create(file)) != null && items.FindItems(elsewhere, ServerPath.CreateFileSpacePath(userID)).Length > 0), "no items");

			container.Resolve<IUnlinkerWithLocalDataRemoval>().UnlinkAndRemoveLocalData();

			Assert.False(File.Exists(file));
		}

		public void Dispose()
		{
			// Each recorded container gets Stop called and is then disposed, including containers
			// whose application was never started.
			foreach (var container in containers)
			{
				// Any exception from Stop is swallowed so the remaining containers are still
				// disposed and the root deleted.
				try
				{
					container.Resolve<IDesktopApplicationService>().Stop();
				}
				catch (Exception)
				{
				}
				container.Dispose();
			}
			try
			{
				// Deletes the whole temp root recursively. An IOException, as from a file still
				// open, leaves the root in place instead of failing the test.
				Directory.Delete(root, true);
			}
			catch (IOException)
			{
			}
		}

		/// <summary>Polls until the condition holds; false when the time runs out.</summary>
		private static bool Eventually(Func<bool> condition, int seconds = 60)
		{
			// With the default 60 seconds and a 200 ms pause between checks, the condition is
			// tried about 300 times. An exception it throws is not caught and ends the wait.
			var watch = Stopwatch.StartNew();
			while (watch.Elapsed < TimeSpan.FromSeconds(seconds))
			{
				if (condition())
				{
					return true;
				}
				Thread.Sleep(200);
			}
			return false;
		}

		/// <summary>Starts the client with the token of a signed-in user stored, and waits until it syncs.</summary>
		private IUnityContainer StartSyncing()
		{
			// SignIn runs first because it sets userID and organizationID, which StoreUser then
			// saves with the token.
			StoreUser(SignIn());
			var container = CreateContainer();
			var application = container.Resolve<IDesktopApplicationService>();

			application.Initialize();
			// Start runs on a worker thread, and this thread polls for SyncEnabled instead of
			// waiting for Start to return.
			Task.Run(() => application.Start());

			Assert.True(Eventually(() => application.StateInfo.Substate == ApplicationSubstate.SyncEnabled), "state: " + application.StateInfo);
			// The client creates the sync folder through SyncFolderManager.PrepareSyncFolder,
			// which here only makes the directory.
			Assert.True(Directory.Exists(SyncFolder));
			return container;
		}

		private IUnityContainer CreateContainer()
		{
			// Each argument has the /Name:value form handed to CommandLineSettingsSource. The two
			// folder arguments repeat the Settings defaults, the locator URI points at the fixture
			// server, and the TCP server, message bus event source and auto update are switched
			// off.
			var container = new TrayContainerFactory(new Settings(root,
				"/ApplicationFolderPath:" + DataFolder,
				"/SyncFolderPath:" + SyncFolder,
				"/LocatorServiceBaseUri:" + server.BaseUri,
				"/EnableMessageBusEventSource:false",
				"/EnableTcpServer:false",
				"/DisableAutoUpdate:true")).GetContainer();
			containers.Add(container);
			return container;
		}

		/// <summary>What a previous run leaves: the pod's addresses and the signed-in user with its token.</summary>
		private void StoreUser(string token)
		{
			// A throwaway container whose using block disposes it, so it comes off the list at
			// once to keep Dispose from calling Stop and Dispose on it again.
			using (var container = CreateContainer())
			{
				containers.Remove(container);
				var repository = container.Resolve<ILocalConfigurationRepository>();
				// The repository is pointed at the data folder and started before the
				// configuration manager starts and loads from it. After the save, both stop in
				// reverse order.
				repository.Initialize(DataFolder);
				var configurationManager = container.Resolve<IConfigurationManager>();
				((IService)repository).Start();
				((IService)configurationManager).Start();
				configurationManager.LoadLocalConfiguration();
				var uri = server.BaseUri;
				configurationManager.SetServiceConfiguration(new ServiceConfiguration("local", uri, uri, uri, uri, uri, uri, uri, new Uri("ws://" + uri.Authority + "/message_bus"), uri));
				// The user is saved with the token as its credentials, together with the current
				// userID and organizationID.
				configurationManager.SetUserConfiguration(new UserConfiguration(userID, StorageServerFixture.UserEmail, new TokenCredentials(new AccessToken(token)), "User", null, organizationID));
				// Saved before stopping, so the next container's client finds this user and token
				// when it starts.
				configurationManager.SaveLocalConfiguration();
				((IService)configurationManager).Stop();
				((IService)repository).Stop();
			}
		}

		/// <summary>Signs in at the stand-in as the web sign-in would and returns the token.</summary>
		private string SignIn()
		{
			// HTTP Basic credentials: the Base64 of the UTF-8 text email:password.
			string basic = Convert.ToBase64String(Encoding.UTF8.GetBytes(StorageServerFixture.UserEmail + ":" + StorageServerFixture.UserPassword));
			// The first POST trades the password for a code. The second sends that code as a
			// Bearer token and gets back the access token with the user's identity and
			// organization. A missing field makes the test throw here.
			string code = (string)Post("v3.0/code", "Basic " + basic, "{}")["code"];
			JObject token = Post("v3.0/token", "Bearer " + code, "{}");
			// These replace the fields that StoreUser saves and that a test then uses to find
			// server items.
			userID = new GuidIdentity(Guid.Parse((string)token["user"]["identity"]));
			organizationID = (int)token["user"]["organization_id"];
			return (string)token["access_token"];
		}

		private JObject Post(string relative, string authorization, string body)
		{
			using (var web = new WebClient())
			{
				web.Headers[HttpRequestHeader.Authorization] = authorization;
				web.Headers[HttpRequestHeader.ContentType] = "application/json";
				// UploadString sends a POST and throws WebException on an error status. The
				// relative path is resolved by Uri rules, which keep the base's path only up to
				// its last slash.
				return JObject.Parse(web.UploadString(new Uri(server.BaseUri, relative), body));
			}
		}

		/// <summary>UnityContainerFactory with the registrations that MacTrayApplicationUnityContainerFactory adds for the application service.</summary>
		private sealed class TrayContainerFactory : UnityContainerFactory
		{
			private readonly Settings settings;

			public TrayContainerFactory(Settings settings)
			{
				this.settings = settings;
			}

			public override IUnityContainer GetContainer()
			{
				// These are added after base.GetContainer, so for any interface the base already
				// maps, Unity resolves these later registrations instead.
				// DesktopApplicationService is mapped under three interfaces and Processors under
				// two.
				return base.GetContainer()
					.RegisterInstance<IApplicationSettingsManager>(settings)
					.RegisterTypeAsSingleton<IApplicationShutdownManager, ShutdownManager>()
					.RegisterTypeAsSingleton<IShellManager, ShellManager>()
					.RegisterTypeAsSingleton<IApplicationService, DesktopApplicationService>()
					.RegisterTypeAsSingleton<ISyncEngineApplicationService, DesktopApplicationService>()
					.RegisterTypeAsSingleton<IDesktopApplicationService, DesktopApplicationService>()
					.RegisterTypeAsSingleton<IRpcServer<TcpThriftServerConfiguration>, TcpThriftServer>()
					.RegisterTypeAsSingleton<IRpcServer<NamedPipeThriftServerConfiguration>, NamedPipeThriftServer>()
					.RegisterTypeAsSingleton<IRpcServer<HttpThriftServerConfiguration>, HttpThriftServer>()
					.RegisterTypeAsSingleton<IManagementServiceHandlerProcessorsProvider, Processors>()
					.RegisterTypeAsSingleton<ISyncServiceHandlerProcessorsProvider, Processors>()
					.RegisterTypeAsSingleton<IHttpThriftServerConfigurationProvider, HttpThriftServerConfigurationProvider>()
					.RegisterTypeAsSingleton<INamedPipeThriftServerConfigurationProvider, NamedPipeThriftServerConfigurationProvider>()
					.RegisterTypeAsSingleton<ITcpThriftServerConfigurationProvider, TcpThriftServerConfigurationProvider>()
					.RegisterType<ISyncServiceHandler, SyncServiceHandler>()
					.RegisterType<IManagementServiceHandler, ManagementServiceHandler>()
					.RegisterType<ITestingServiceHandler, TestingServiceHandler>()
					.RegisterTypeAsSingleton<IWatcherManager, MacWatcherManager>()
					.RegisterTypeAsSingleton<IFileSystemEntryFilter, EntryFilter>()
					.RegisterTypeAsSingleton<IHealthReportingService, SyncCore.NoHealthReporting>()
					.RegisterTypeAsSingleton<ISyncFolderManager, SyncFolderManager>()
					.RegisterTypeAsSingleton<IClientDetailsProvider, DefaultClientDetailsProvider>()
					.RegisterTypeAsSingleton<IDiagnosticService, MonoDiagnosticService>()
					.RegisterTypeAsSingleton<INotificationManager, NotificationManager>()
					.RegisterTypeAsSingleton<IUnlinkerWithLocalDataRemoval, UnlinkerWithLocalDataRemoval>()
					.RegisterTypeAsSingleton<IWebSocketFactory, WebSocketFactory>()
					.RegisterTypeAsSingleton<ISyncFolderConfigurationCheckService, SyncFolderConfigurationCheckService>()
					.RegisterTypeAsSingleton<ICookieRemovalService, NoCookies>();
			}
		}

		/// <summary>The settings the program reads, from command-line style arguments; the defaults lie under the application folder.</summary>
		private sealed class Settings : ApplicationSettingsManager
		{
			private readonly string root;
			private readonly string[] arguments;

			public Settings(string root, params string[] arguments)
			{
				this.root = root;
				this.arguments = arguments;
			}

			private string Folder(string name)
			{
				return Path.Combine(root, name);
			}

			protected override IEnumerable<ISettingsSource> GetSettingsSources()
			{
				// The argument list is the only settings source this manager offers.
				yield return new CommandLineSettingsSource(arguments);
			}

			protected override string GetDefaultClientUpdateInfosStoragePath() { return Folder("Clients"); }
			protected override string GetDefaultDesktopFolderPath() { return Folder("Desktop"); }
			protected override string GetDefaultDocumentsFolderPath() { return Folder("Documents"); }
			/// <summary>
			/// "data" and "Sync" match DataFolder and SyncFolder, the same paths the arguments
			/// give.
			/// </summary>
			protected override string GetDefaultApplicationFolderPath() { return Folder("data"); }
			protected override string GetDefaultSyncFolderPath() { return Folder("Sync"); }
			protected override string GetDefaultClientType() { return "Sync-MacApp"; }
			protected override string GetDefaultFeedbackSource() { return "MacOSXApp"; }
			protected override KernelObjectNamespace GetDefaultKernelObjectNamespace() { return KernelObjectNamespace.User; }
			/// <summary>
			/// Returns true, but the argument list carries /EnableTcpServer:false.
			/// </summary>
			protected override bool EnableTcpServerByDefault() { return true; }
			protected override bool EnableNamedPipeServerByDefault() { return false; }
			protected override string GetDefaultDownloadsFolderPath() { return Folder("Downloads"); }
			protected override string GetDefaultMusicFolderPath() { return Folder("Music"); }
			protected override string GetDefaultPicturesFolderPath() { return Folder("Pictures"); }
			protected override string GetDefaultVideosFodlerPath() { return Folder("Movies"); }
			protected override string GetDefaultUserProfilePath() { return Folder(string.Empty); }
		}

		/// <summary>The tray's shutdown manager ends the process; here it only records the request.</summary>
		private sealed class ShutdownManager : ApplicationShutdownManagerBase
		{
			public ShutdownManager(IApplicationSettingsManager applicationSettingsManager) : base(applicationSettingsManager)
			{
			}

			/// <summary>
			/// Empty, so a shutdown or restart request ends nothing and the test process keeps
			/// running.
			/// </summary>
			protected override void DoShutdown()
			{
			}

			protected override void DoRestart(IDictionary<string, string> additionalRestartParameters = null)
			{
			}
		}

		/// <summary>The tray's filter with the names that macOS keeps out of sync.</summary>
		private sealed class EntryFilter : FileSystemEntryFilterBase
		{
			/// <summary>
			/// Every path and folder passes these three checks, and HasInvalidEndings rejects no
			/// name.
			/// </summary>
			public override bool CanMapFolder(LocalPath path) { return true; }
			protected override bool IsValidLocalFolderPath(LocalPath path) { return true; }
			protected override bool IsValidFilePath(LocalPath path) { return true; }
			protected override string[] GetExcludedFilesPattern() { return new[] { ".", "..", ".DS_Store", "~$*", "*.tmp" }; }
			protected override string[] GetExcludedFolderNames() { return new[] { ".", "..", SpecialFileNames.UserDataInMappedFolder }; }
			protected override bool HasInvalidEndings(string name) { return false; }
		}

		/// <summary>The tray's sync folder manager also adds the folder to the Finder side bar.</summary>
		private sealed class SyncFolderManager : ISyncFolderManager
		{
			/// <summary>
			/// shouldCopyUserGuide is ignored, so no user guide is copied into the folder.
			/// </summary>
			public void PrepareSyncFolder(string path, bool shouldCopyUserGuide) { Directory.CreateDirectory(path); }
			public void RegisterLinkInFileManager(string syncFolderPath) { }
			public void UnregisterLinkInFileManager(string syncFolderPath) { }
		}

		/// <summary>The tray's cookie removal clears the web view's cookie store, which has no cookies here.</summary>
		private sealed class NoCookies : ICookieRemovalService
		{
			public void RemoveCookiesForUrls(IEnumerable<Uri> uris) { }
		}

		/// <summary>The RPC handlers' processors: only the application service, which the servers here never call.</summary>
		private sealed class Processors : ThriftServiceHandlerProcessorProviderBase, IManagementServiceHandlerProcessorsProvider, ISyncServiceHandlerProcessorsProvider
		{
			/// <summary>
			/// Unity supplies the Func itself and resolves the application service only when the
			/// Func is called, not when Processors is built.
			/// </summary>
			public Processors(Func<ISyncEngineApplicationService> applicationService) : base(applicationService)
			{
			}
		}
	}
}
