/*
 * Checks what a client keeps across a restart by running two SyncCore instances, one after the
 * other, on the same temp root folder. Each test starts a core and waits for it to sync, then
 * calls Stop, which leaves the data and sync folders in place. It then changes a file, the
 * selective sync settings or the items database, and starts a second core on that root. The second
 * core's items, server versions and local folders are then compared with what the first one left.
 * Only the second core is disposed, and its Dispose also tries to delete the root folder.
 */
using System;
using System.IO;
using System.Linq;
using NLog;
using NLog.Config;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Entities.Policies.Rules;
using Sync.Desktop.Core.Application;
using Sync.Desktop.Core.Application.SelfDiagnostic;
using Sync.Desktop.Core.Engine.Impl.Tasks.Local;
using Sync.Desktop.Core.Policies;
using Sync.Desktop.Core.Items;
using Sync.Desktop.Core.Items.Dto;
using Sync.Desktop.Core.Items.StateMachine;
using Sync.Server.WebServices.StorageService.Client.StorageService;
using Sync.Tests.ServiceClients;
using Sync.Tests.Tray;
using Xunit;
using Path = System.IO.Path;

namespace Sync.Tests.SyncJobs
{
	/// <summary>
	/// What a synced client keeps across a restart: its items in Items.db and its selective sync choices.
	/// </summary>
	public class ItemPersistenceTests : IClassFixture<StorageServerFixture>
	{
		private readonly StorageServerFixture server;
		/// <summary>
		/// xUnit creates a new instance for each test, so each test gets its own root, and both of
		/// its cores are handed this same path.
		/// </summary>
		private readonly string root = Path.Combine(Path.GetTempPath(), "sync-core-" + Guid.NewGuid().ToString("N"));

		public ItemPersistenceTests(StorageServerFixture server)
		{
			this.server = server;
		}

		/// <summary>Files are written while no core runs, so that the start's own indexing finds them.</summary>
		[Fact]
		public void ARestartedClientLoadsItsItemsAndHashesAndUploadsOnlyTheFileChangedWhileStopped()
		{
			// The random part of each name keeps tests from colliding with each other on the
			// shared server fixture.
			string kept = NewName(".txt");
			string changed = NewName(".txt");
			Directory.CreateDirectory(SyncFolder);
			File.WriteAllText(Path.Combine(SyncFolder, kept), "kept");
			File.WriteAllText(Path.Combine(SyncFolder, changed), "first");
			// The SyncCore constructor returns only after a mapping is prepared and the file space
			// has a server revision, so the files written above are picked up by its start-up
			// indexing.
			var first = new SyncCore(server, root);
			Assert.True(SyncCore.Eventually(() => IsSynced(first, kept) && IsSynced(first, changed)), first.Describe(Path.Combine(SyncFolder, kept)));
			// The ID is kept so the second core can show it loaded this same item from Items.db
			// rather than indexing the file as a new item.
			Guid keptID = first.Item(Path.Combine(SyncFolder, kept)).ID;
			// Stop disposes the container but keeps the folders, so Items.db and the saved
			// configuration remain for the next core.
			first.Stop();

			// This write happens while no core runs, so only the second core's start-up indexing
			// can notice it.
			File.WriteAllText(Path.Combine(SyncFolder, changed), "changed while stopped");
			var hashed = new TrayMenuAndSettingsTests.LineTarget();
			// The capture rule is added to the existing configuration if there is one, and
			// assigning the configuration back makes NLog apply it. From here on, lines logged by
			// ComputeFileHashTask reach the target.
			var logging = LogManager.Configuration ?? new LoggingConfiguration();
			logging.AddRule(LogLevel.Debug, LogLevel.Fatal, hashed, typeof(ComputeFileHashTask).FullName);
			LogManager.Configuration = logging;

			using (var second = new SyncCore(server, root))
			{
				// An equal ID shows the item came from the stored database rather than being
				// created again.
				Assert.Equal(keptID, second.Item(Path.Combine(SyncFolder, kept)).ID);
				// The first core uploaded the file as version 1, so version 2 means the change
				// made while stopped was uploaded exactly once more.
				Assert.True(SyncCore.Eventually(() => ServerFile(second, changed).VersionNumber == 2 && IsSynced(second, changed)), second.Describe(Path.Combine(SyncFolder, changed)));
				// The unchanged file keeps version 1 because it was not uploaded again.
				Assert.Equal(1, ServerFile(second, kept).VersionNumber);
				lock (hashed.Lines)
				{
					// Only the changed file was hashed again, and no hash log line names the kept
					// file.
					Assert.Contains(hashed.Lines, line => line.Contains(changed));
					Assert.DoesNotContain(hashed.Lines, line => line.Contains(kept));
				}
			}
		}

		[Fact]
		public void AFolderWhoseSyncIsTurnedOffLeavesTheDiskStaysOffAfterARestartAndComesBackWhenTurnedOn()
		{
			// With an empty extension the name serves as a folder name.
			string name = NewName(string.Empty);
			string folder = Path.Combine(SyncFolder, name);
			Directory.CreateDirectory(folder);
			File.WriteAllText(Path.Combine(folder, "inside.txt"), "inside");
			var first = new SyncCore(server, root);
			// The name uses '/' as separator because IsSynced passes it to Path.Combine for the
			// local path and splits it on '/' for the server path.
			Assert.True(SyncCore.Eventually(() => IsSynced(first, name + "/inside.txt")), first.Describe(Path.Combine(folder, "inside.txt")));

			// Disabling removes the folder from disk. The server keeps it, because enabling later
			// brings inside.txt back.
			ChangeSync(first, name, SelectiveSyncState.Disabled);
			Assert.True(SyncCore.Eventually(() => !Directory.Exists(folder)), first.Describe(folder));
			first.Stop();

			string marker = NewName(".txt");
			// Once this marker file is synced, the second core has indexed the folder, so the
			// folder's absence checked next reflects the stored choice.
			File.WriteAllText(Path.Combine(SyncFolder, marker), "while stopped");
			using (var second = new SyncCore(server, root))
			{
				Assert.True(SyncCore.Eventually(() => IsSynced(second, marker)), second.Describe(Path.Combine(SyncFolder, marker)));
				Assert.False(Directory.Exists(folder));

				ChangeSync(second, name, SelectiveSyncState.Enabled);
				// File.ReadAllText throws while the file is still missing, and Eventually treats
				// that as false and polls again.
				Assert.True(SyncCore.Eventually(() => File.ReadAllText(Path.Combine(folder, "inside.txt")) == "inside"), second.Describe(folder));
			}
		}

		[Fact]
		public void AFolderWhoseSyncIsTurnedOffAndAtOnceOnAgainKeepsItsFilesLocallyAndOnTheServerAfterARestart()
		{
			string name = NewName(string.Empty);
			Directory.CreateDirectory(Path.Combine(SyncFolder, name));
			File.WriteAllText(Path.Combine(SyncFolder, name, "delta.txt"), "delta");
			File.WriteAllText(Path.Combine(SyncFolder, name, "eps.txt"), "eps");
			var first = new SyncCore(server, root);
			Assert.True(SyncCore.Eventually(() => IsSynced(first, name + "/delta.txt") && IsSynced(first, name + "/eps.txt")), first.Describe(Path.Combine(SyncFolder, name, "eps.txt")));

			// Disabling and at once enabling again must end with both files still on disk and
			// synced, before the restart and after it.
			ChangeSync(first, name, SelectiveSyncState.Disabled);
			ChangeSync(first, name, SelectiveSyncState.Enabled);
			Assert.True(SyncCore.Eventually(() => IsSynced(first, name + "/delta.txt") && IsSynced(first, name + "/eps.txt")
				&& File.Exists(Path.Combine(SyncFolder, name, "delta.txt")) && File.Exists(Path.Combine(SyncFolder, name, "eps.txt"))), first.Describe(Path.Combine(SyncFolder, name, "eps.txt")));
			first.Stop();

			using (var second = new SyncCore(server, root))
			{
				// This marker is written after the second core has started, so its sync shows the
				// core's watching and indexing are running.
				string marker = NewName(".txt");
				File.WriteAllText(Path.Combine(SyncFolder, marker), "after the start's indexing");
				Assert.True(SyncCore.Eventually(() => IsSynced(second, marker)), second.Describe(Path.Combine(SyncFolder, marker)));
				// This is checked once, without polling: by the time the marker is synced, both
				// files must still be Synced.
				Assert.True(IsSynced(second, name + "/delta.txt") && IsSynced(second, name + "/eps.txt"), second.Describe(Path.Combine(SyncFolder, name, "eps.txt")));
			}
		}

		[Fact]
		public void AfterADamagedItemsDatabaseIsDroppedAMappedDocumentsFolderSyncsAgain()
		{
			// The Documents folder lies under the root but outside the Sync folder, so it is
			// mapped through the folder policy.
			string documents = Path.Combine(root, "Documents");
			Directory.CreateDirectory(documents);
			File.WriteAllText(Path.Combine(documents, "before.txt"), "before");
			var first = new SyncCore(server, root);
			// SettingsManager returns the same settings object on every call, so setting the path
			// here is seen by the core.
			first.Resolve<IApplicationSettingsManager>().GetSettings().DocumentsFolderPath = documents;
			var policies = first.Resolve<IPolicyManager>();
			// The folder policy below is applied only after the admin policy has arrived, waiting
			// at most 30 s for it.
			Assert.True(SyncCore.Eventually(() => policies.HasAdminPolicy, 30));
			policies.SaveAndApplyFolderPolicy(new FolderPolicyRuleSet(new FolderPolicyRule("documents", true)), false);
			Assert.True(SyncCore.Eventually(() => first.Item(Path.Combine(documents, "before.txt")).State == ItemState.Synced), first.Describe(Path.Combine(documents, "before.txt")));
			// The folder is read before Stop because Stop disposes the container that
			// Configuration comes from.
			string itemsFolder = first.Configuration.AppDataUserDataFolderPath;
			first.Stop();

			// the self-diagnostic of the next start finds Items.db damaged and drops it
			using (var stream = new FileStream(Path.Combine(itemsFolder, "Items.db"), FileMode.Open, FileAccess.ReadWrite))
			{
				stream.Position = 4096;
				// This overwrites bytes 4096 to 8191 of Items.db with one repeated byte, so the
				// diagnostic below finds the database damaged.
				stream.Write(Enumerable.Repeat((byte)0xA5, 4096).ToArray(), 0, 4096);
			}
			// The handler is run directly, before the next start, and must report the issue
			// resolved.
			Assert.True(new DbCorruptedDiagnosticHandler(itemsFolder, "Items").Run(true).IsIssueResolved);
			File.WriteAllText(Path.Combine(documents, "after.txt"), "after");

			using (var second = new SyncCore(server, root))
			{
				// The old database is gone, so before.txt also has to be indexed again. The test
				// needs both files synced.
				Assert.True(SyncCore.Eventually(() => second.Item(Path.Combine(documents, "after.txt")).State == ItemState.Synced
					&& second.Item(Path.Combine(documents, "before.txt")).State == ItemState.Synced), second.Describe(Path.Combine(documents, "after.txt")));
			}
		}

		private string SyncFolder
		{
			// This is the same folder that SyncCore uses under the root.
			get { return Path.Combine(root, "Sync"); }
		}

		/// <summary>
		/// Changes the selective sync state of a top-level folder directly under the user's sync
		/// folder on the server.
		/// </summary>
		private static void ChangeSync(SyncCore core, string name, SelectiveSyncState state)
		{
			core.Resolve<IItemManager>().ChangeSelectiveSyncSettings(ServerPath.CreateSyncFolderPath(core.UserID).Append(name),
				ServerPath.CreateFileSpacePath(core.UserID), state);
		}

		/// <summary>
		/// True only when the local item exists and is Synced and the file also appears in its
		/// server folder's listing. The name may contain '/'.
		/// </summary>
		private static bool IsSynced(SyncCore core, string name)
		{
			ItemDto item = core.Item(Path.Combine(core.SyncFolder, name));
			return item != null && item.State == ItemState.Synced && ServerFile(core, name) != null;
		}

		private static ServerFileInfo ServerFile(SyncCore core, string name)
		{
			// The listing is of the parent folder. SelectMany flattens its batches, and
			// SingleOrDefault gives null when no entry has this path.
			ServerPath path = ServerPath.CreateSyncFolderPath(core.UserID).Append(name.Split('/'));
			using (var listing = core.Resolve<IStorageServiceClient>().BeginGetFolderEntries(path.Parent))
			{
				return listing.Result.Data.SelectMany(b => b).OfType<ServerFileInfo>().SingleOrDefault(e => e.ServerPath == path);
			}
		}

		private static string NewName(string extension)
		{
			// The name is "item-" followed by the first 12 hex characters of a new GUID and the
			// given extension.
			return "item-" + Guid.NewGuid().ToString("N").Substring(0, 12) + extension;
		}
	}
}
