/*
 * Runs a full sync core inside a test. It builds the application's Unity container with test
 * registrations for settings and the default configuration, then signs in to the server over HTTP
 * and points every service client at that server. It then starts the services one by one in a
 * fixed order, recording each one in `started`. The constructor blocks until a mapping is prepared
 * and the file space has a server revision, and throws otherwise. Stop stops the recorded services
 * in reverse order and disposes the container but leaves the folders, so a new SyncCore on the
 * same root behaves as a restart. Dispose additionally tries to delete the root folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Path = System.IO.Path;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Microsoft.Practices.Unity;
using Newtonsoft.Json.Linq;
using Sync.Common.Entities;
using Sync.Common.Entities.Identities;
using Sync.Common.Entities.FileSystem;
using Sync.Common.ServiceClients.Metadata;
using Sync.Desktop.Core.Application;
using Sync.Desktop.Core.Application.Impl;
using Sync.Desktop.Core.Common.Services;
using Sync.Desktop.Core.Common.Diagnostics;
using Sync.Desktop.Core.Common.Unity;
using Sync.Desktop.Core.Configuration;
using Sync.Desktop.Core.Configuration.Impl;
using Sync.Desktop.Core.Configuration.Impl.Local;
using Sync.Desktop.Core.Engine;
using Sync.Desktop.Core.Engine.Impl.Spooling;
using Sync.Desktop.Core.Indexer.Local;
using Sync.Desktop.Core.Indexer.Local.Impl.Watchers;
using Sync.Desktop.Core.Indexer.Server;
using Sync.Desktop.Core.Items;
using Sync.Desktop.Core.Items.Dto;
using Sync.Desktop.Core.Items.Impl.Services.Repository;
using Sync.Desktop.Core.Items.Personalization;
using Sync.Desktop.Core.Items.SyncIssues;
using Sync.Desktop.Core.Notification;
using Sync.Desktop.Core.Notification.Impl;
using Sync.Desktop.Core.Policies;
using Sync.Desktop.Core.Policies.Impl;
using Sync.Server.WebServices.StorageService.Client.MessageBus;
using Sync.Desktop.Core.Common.SyncIssues;
using Sync.Desktop.Core.Common.Tasks;
using Sync.Desktop.Core.Common.Time;
using Sync.Desktop.Core.Common.IO;
using Sync.Desktop.Core.Contacts;
using Sync.Desktop.Core.Contacts.Repository;
using Sync.Desktop.Core.Storage;
using Sync.Server.WebServices.StorageService.Client.Common.Authentication;
using Sync.Server.WebServices.StorageService.Client.Common.Configuration;
using Sync.Server.WebServices.Websocket;
using Sync.Tests.ServiceClients;

namespace Sync.Tests.SyncJobs
{
	/// <summary>
	/// The sync core as the application joins it: the container of UnityContainerFactory with the platform registrations
	/// that the tray application adds, signed in to the storage-server stand-in, its services started in the order
	/// SyncEngineApplicationService starts them, with a sync folder and a data folder in the temp folder.
	/// </summary>
	public sealed class SyncCore : IDisposable
	{
		/// <summary>
		/// Holds the services in start order. Stop walks it backwards and then empties it.
		/// </summary>
		private readonly List<IService> started = new List<IService>();
		private readonly string root;

		/// <summary>
		/// Each core made this way gets a fresh root, so it starts with no data as a new client of
		/// the account.
		/// </summary>
		public SyncCore(StorageServerFixture server) : this(server, Path.Combine(Path.GetTempPath(), "sync-core-" + Guid.NewGuid().ToString("N")))
		{
		}

		/// <summary>The core on the folders of an earlier core that was stopped (Stop), as a restart of the client.</summary>
		public SyncCore(StorageServerFixture server, string root)
		{
			this.root = root;
			DataFolder = Path.Combine(root, "data");
			SyncFolder = Path.Combine(root, "Sync");
			// CreateDirectory does nothing for folders that already exist, so a core on an earlier
			// root keeps that root's contents.
			Directory.CreateDirectory(DataFolder);
			Directory.CreateDirectory(SyncFolder);

			Container = new PlatformContainerFactory().GetContainer();
			// These instances are registered after the factory's own registrations, so they are
			// the ones the container resolves.
			Container.RegisterInstance<IDefaultConfigurationProvider>(new DefaultProvider(DataFolder, SyncFolder));
			// Only the polling event source is enabled here; the message bus source is off.
			Container.RegisterInstance<IApplicationSettingsManager>(new SettingsManager(new ApplicationSettings
			{
				ApplicationFolderPath = DataFolder,
				SyncFolderPath = SyncFolder,
				ClientType = "desktop",
				EnablePollingEventSource = true,
				EnableMessageBusEventSource = false,
				MaxSafeItemsCountCheckInterval = 120000,
			}));

			// SignIn returns the token JSON, from which the user's identity and the access token
			// are read.
			JObject token = SignIn(server.BaseUri);
			var user = (JObject)token["user"];
			UserID = new GuidIdentity(Guid.Parse((string)user["identity"]));
			var accessToken = new AccessToken((string)token["access_token"]);

			var clientConfiguration = Container.Resolve<IServiceClientConfigurator>();
			clientConfiguration
				.SetStorageServiceUri(server.BaseUri)
				.SetKmsUri(server.BaseUri)
				.SetMessageBusUri(new Uri("ws://" + server.BaseUri.Authority + "/message_bus"))
				.SetClientInfo(new Client(Guid.NewGuid(), "desktop", "1.0.0.0", "host", "model", "mac", "10"))
				.SetRequestTimeout(TimeSpan.FromMinutes(1))
				.SetMetadataServiceUri(new Uri(server.BaseUri, "v4.0/"))
				.SetToken(accessToken.Token)
				.SetOrganizationID(1)
				.SetUserIdentity(UserID);
			// This must come after the configurator calls, because it reads the metadata
			// configuration they built.
			Container.Resolve<IMetadataServiceClient>().Initialize(Container.Resolve<IServiceClientConfigurationManager>().MetadataServiceConfiguration);
			Container.Resolve<IAuthTokenManager>().OnTokenObtained(accessToken.Token);

			// The repository is initialized with the data folder before it is started below.
			Container.Resolve<ILocalConfigurationRepository>().Initialize(DataFolder);
			Configuration = Container.Resolve<IConfigurationManager>();

			// Services are started in this order, and Stop stops them in the reverse order.
			Start<ITimeService>();
			Start<IFileSystem>();
			Start<IItemsSyncIssuesReporter>();
			Start<ISyncIssuesTrackingService>();
			Start<ITaskScheduler>();
			Start<ILocalConfigurationRepository>();
			Start<IConfigurationManager>();
			// The saved local configuration is loaded first, then service, user and sync folder
			// settings are set and saved again. A restarted core therefore ends with the same
			// values.
			Configuration.LoadLocalConfiguration();
			Configuration.SetServiceConfiguration(new ServiceConfiguration("local", server.BaseUri, server.BaseUri, server.BaseUri, server.BaseUri, server.BaseUri, server.BaseUri, server.BaseUri, new Uri("ws://" + server.BaseUri.Authority + "/message_bus"), server.BaseUri));
			Configuration.SetUserConfiguration(new UserConfiguration(UserID, StorageServerFixture.UserEmail, new TokenCredentials(accessToken), "User", null, 1));
			Configuration.SetSyncFolderPath(SyncFolder);
			Configuration.SaveLocalConfiguration();
			// This user data folder is where Items.db is kept, so it must exist before the item
			// repository starts.
			Directory.CreateDirectory(Configuration.AppDataUserDataFolderPath);

			Start<IItemRepository>();
			Start<IPersonalizationRepositoryService>();
			Start<IPolicyRepository>();
			Start<IOrganizationRepository>();
			Start<IFileManager>();
			Start<IFileTransferManager>();
			Start<ISharingManager>();
			Start<IPolicyManager>();
			Start<IItemManager>();
			Start<IMappingApplicationDataManager>();
			Start<IWatcherEventAggregator>();
			Start<IWatcherManager>();
			Start<ILocalIndexer>();
			Container.Resolve<INotificationManager>(); // as in the tray, it hears of the share invitations that the first index finds
			// Initialize is called on the indexer before it is started.
			Container.Resolve<IServerIndexer>().Initialize(true, false, TimeSpan.FromSeconds(1));
			Start<IServerIndexer>();
			Start<ISpoolFileInfoRepository>();
			Start<ISpoolManager>();
			Start<ISyncEngine>();

			// Waits up to 30 s. Without a prepared mapping and an indexed file space, the tests
			// would poll against a core that never syncs.
			if (!Eventually(() => Container.Resolve<IMappingManager>().GetPreparedMappings().Length > 0
				&& Resolve<IItemManager>().GetCurrentUserFileSpace().FileSpaceServerRevision.HasValue, 30))
			{
				throw new InvalidOperationException("The sync folder mapping was not prepared or the file space not indexed.");
			}
		}

		public IUnityContainer Container { get; private set; }

		public IConfigurationManager Configuration { get; private set; }

		public GuidIdentity UserID { get; private set; }

		public string DataFolder { get; private set; }

		public string SyncFolder { get; private set; }

		/// <summary>The item of a local path, for a failing assertion's message.</summary>
		public string Describe(string localPath)
		{
			ItemDto item = Item(localPath);
			// Gives the item's path mapping and state, or a message saying no item was found.
			return item == null ? "no item for " + localPath : item.PathMapping + " " + item.State;
		}

		public ItemDto Item(string localPath)
		{
			// Returns null when no item is mapped to the path, which Describe and the tests'
			// IsSynced handle.
			return Resolve<IItemManager>().FindItemMappedLocally(LocalPath.Create(localPath));
		}

		public T Resolve<T>()
		{
			return Container.Resolve<T>();
		}

		/// <summary>Polls until the condition holds; false when the time runs out.</summary>
		public static bool Eventually(Func<bool> condition, int seconds = 60)
		{
			// The condition is checked at once, then every 250 ms. With the default 60 s that
			// makes about 240 checks.
			var watch = Stopwatch.StartNew();
			while (watch.Elapsed < TimeSpan.FromSeconds(seconds))
			{
				try
				{
					// An exception from the condition, such as reading a file that does not exist
					// yet, counts as not yet true and does not end the wait.
					if (condition())
					{
						return true;
					}
				}
				catch (Exception)
				{
				}
				Thread.Sleep(250);
			}
			// The last check may start just before the deadline, so a condition met after that
			// returns false.
			return false;
		}

		public void Dispose()
		{
			// Stop runs first so no service holds files in the root while it is deleted. An
			// IOException during the delete is ignored.
			Stop();
			try
			{
				Directory.Delete(root, true);
			}
			catch (IOException)
			{
			}
		}

		/// <summary>Stops the services as the application stops them, keeping the folders.</summary>
		public void Stop()
		{
			// Stopping in reverse start order stops dependent services before the ones started
			// ahead of them. An exception from one service is swallowed so the rest are still
			// stopped.
			foreach (IService service in Enumerable.Reverse(started))
			{
				try
				{
					if (service.CanStop)
					{
						service.Stop();
					}
				}
				catch (Exception)
				{
				}
			}
			// Clearing the list makes a second Stop, such as the one inside Dispose after an
			// explicit Stop, stop nothing again.
			started.Clear();
			Container.Dispose();
		}

		private void Start<T>()
		{
			// Every type passed to Start must resolve to an IService, or the cast throws.
			var service = (IService)Container.Resolve<T>();
			if (service.CanStart)
			{
				service.Start();
			}
			// The service is recorded even when it could not start, so Stop still looks at it and
			// checks CanStop.
			started.Add(service);
		}

		private static JObject SignIn(Uri baseUri)
		{
			// Step one sends the email and password as Basic credentials to v3.0/code to get a
			// code. Step two sends that code as a Bearer credential to v3.0/token with a new
			// client ID, and gets back the token JSON.
			string basic = Convert.ToBase64String(Encoding.UTF8.GetBytes(StorageServerFixture.UserEmail + ":" + StorageServerFixture.UserPassword));
			string code = (string)Post(baseUri, "v3.0/code", "Basic " + basic, "{}")["code"];
			return Post(baseUri, "v3.0/token", "Bearer " + code, "{\"client_id\":\"" + Guid.NewGuid() + "\",\"client_type\":\"desktop\",\"client_version\":\"1.0\"}");
		}

		private static JObject Post(Uri baseUri, string relative, string authorization, string body)
		{
			using (var web = new WebClient())
			{
				web.Headers[HttpRequestHeader.Authorization] = authorization;
				web.Headers[HttpRequestHeader.ContentType] = "application/json";
				// UploadString sends a POST. An error status from the server raises a WebException
				// here.
				return JObject.Parse(web.UploadString(new Uri(baseUri, relative), body));
			}
		}

		/// <summary>UnityContainerFactory with the registrations of MacTrayApplicationUnityContainerFactory that the sync needs.</summary>
		private sealed class PlatformContainerFactory : UnityContainerFactory
		{
			public override IUnityContainer GetContainer()
			{
				// These registrations are added on top of the factory's base registrations, as
				// singletons.
				return base.GetContainer()
					.RegisterTypeAsSingleton<IWatcherManager, MacWatcherManager>()
					.RegisterTypeAsSingleton<IFileSystemEntryFilter, MacFileSystemEntryFilter>()
					.RegisterTypeAsSingleton<IClientDetailsProvider, DefaultClientDetailsProvider>()
					.RegisterTypeAsSingleton<INotificationManager, NotificationManager>()
					.RegisterTypeAsSingleton<IWebSocketFactory, WebSocketFactory>()
					.RegisterTypeAsSingleton<IHealthReportingService, NoHealthReporting>();
			}
		}

		/// <summary>The tray's health reporting shows dialogs; the sync jobs and the start never call it.</summary>
		internal sealed class NoHealthReporting : IHealthReportingService
		{
			/// <summary>
			/// Unhandled exceptions passed here are ignored. The two report methods throw
			/// NotSupportedException.
			/// </summary>
			public void TryProcessUnhandledException(Exception e)
			{
			}

			public System.Threading.Tasks.Task SendDiagnosticReportAsync(DiagnosticReportRequestOriginator originator, CancellationToken cancellationToken)
			{
				throw new NotSupportedException();
			}

			public System.Threading.Tasks.Task CreateDiagnosticReportAsync(DiagnosticReportRequestOriginator originator, CancellationToken cancellationToken)
			{
				throw new NotSupportedException();
			}
		}

		private sealed class SettingsManager : IApplicationSettingsManager
		{
			private readonly ApplicationSettings settings;

			public SettingsManager(ApplicationSettings settings)
			{
				this.settings = settings;
			}

			/// <summary>
			/// Returns the same instance each time, so changes a test makes to the settings are
			/// seen by the core.
			/// </summary>
			public ApplicationSettings GetSettings()
			{
				return settings;
			}
		}

		private sealed class DefaultProvider : IDefaultConfigurationProvider
		{
			private readonly string dataFolder;
			private readonly string syncFolder;

			public DefaultProvider(string dataFolder, string syncFolder)
			{
				this.dataFolder = dataFolder;
				this.syncFolder = syncFolder;
			}

			public DefaultConfiguration GetConfiguration()
			{
				// Gives the core this root's data and sync folders as its defaults.
				return new DefaultConfiguration(dataFolder, syncFolder, false, false);
			}
		}
	}
}
