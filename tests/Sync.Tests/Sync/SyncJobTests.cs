/*
 * End-to-end sync tests. Each test gets a new SyncCore with a fresh root and disposes it
 * afterwards. A test changes something locally or through the storage client, then polls with
 * SyncCore.Eventually until the other side matches. Server paths are built from '/'-separated
 * names under the user's sync folder. Some tests start a second SyncCore on the same account to
 * act as another client, and others suspend the engine services or set speed limits in the
 * configuration.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Diagnostics;
using Sync.Common.Entities;
using Sync.Common.Entities.Policies.Rules;
using Sync.Desktop.Core.Application;
using Sync.Desktop.Core.Policies;
using Sync.Desktop.Core.Storage;
using Sync.Desktop.Core.Engine;
using Sync.Desktop.Core.Engine.Impl.Spooling;
using Sync.Desktop.Core.Indexer.Server;
using Sync.Desktop.Common.UI;
using Sync.Desktop.Core.Common.Services;
using Sync.Desktop.Core.Items.StateMachine;
using Sync.Desktop.Core.Items;
using Sync.Desktop.Core.Items.Dto;
using Sync.Common.Entities.FileSystem;
using Sync.Server.WebServices.StorageService.Client.StorageService;
using Sync.Tests.ServiceClients;
using Xunit;
using Path = System.IO.Path;

namespace Sync.Tests.SyncJobs
{
	/// <summary>
	/// The sync jobs end to end: the core as the application joins it, against the storage-server stand-in.
	/// </summary>
	public class SyncJobTests : IClassFixture<StorageServerFixture>, IDisposable
	{
		private readonly StorageServerFixture server;
		private readonly SyncCore core;
		private readonly IStorageServiceClient storage;

		public SyncJobTests(StorageServerFixture server)
		{
			this.server = server;
			// xUnit creates this class for each test, so each test gets its own ready core; the
			// constructor waits until mapping and indexing are done.
			core = new SyncCore(server);
			// This client comes from the core's container and is signed in as the same user. Tests
			// use it to act on the server directly.
			storage = core.Resolve<IStorageServiceClient>();
		}

		[Fact]
		public void ANewLocalFileEndsUploaded()
		{
			string name = NewName(".txt");
			string file = LocalFile(name, "hello");

			// ServerNames lists only the sync folder's top level, which is where this file is
			// created.
			Assert.True(SyncCore.Eventually(() => ServerNames().Contains(name)), core.Describe(file));
		}

		[Fact]
		public void ANewServerFileEndsDownloaded()
		{
			string name = NewName(".txt");
			UploadToServer(name, "from the server");

			string file = Path.Combine(core.SyncFolder, name);
			Assert.True(SyncCore.Eventually(() => File.ReadAllText(file) == "from the server"), core.Describe(file));
		}

		[Fact]
		public void AServerFileTwoFoldersDeepBeforeTheFirstIndexEndsDownloaded()
		{
			// A path three levels deep, e.g. "item-a/item-b/item-c.txt", with '/' as separator.
			string path = NewName(string.Empty) + "/" + NewName(string.Empty) + "/" + NewName(".txt");
			// The file's parent folder is created on the server before the file is uploaded into
			// it.
			storage.CreateFolder(ServerFile(path).Parent);
			UploadToServer(path, "two folders deep");

			// another client of the account: its first index finds the file already on the server
			using (var second = new SyncCore(server))
			{
				string file = Path.Combine(second.SyncFolder, path);
				Assert.True(SyncCore.Eventually(() => File.ReadAllText(file) == "two folders deep"), second.Describe(file));
			}
		}

		[Fact]
		public void WhatDocumentsHoldsOnTheServerReachesAClientThatMapsItAfterItsFirstIndex()
		{
			string path = NewName(string.Empty) + "/" + NewName(".txt");
			// This path is under the Documents top-level folder rather than under the sync folder.
			ServerPath file = ServerPath.CreateTopLevelFolderPath(core.UserID, TopLevelFoldersName.Documents).Append(path.Split('/'));
			storage.CreateFolder(file.Parent);
			UploadToServer(file, "in documents");

			// another client of the account maps Documents on its Folders tab
			using (var second = new SyncCore(server))
			{
				string documents = Path.Combine(second.DataFolder, "Documents");
				Directory.CreateDirectory(documents);
				second.Resolve<IApplicationSettingsManager>().GetSettings().DocumentsFolderPath = documents;
				var policies = second.Resolve<IPolicyManager>();
				// The admin policy must be present before the Documents folder policy is applied.
				Assert.True(SyncCore.Eventually(() => policies.HasAdminPolicy, 30));
				policies.SaveAndApplyFolderPolicy(new FolderPolicyRuleSet(new FolderPolicyRule("documents", true)), false);

				string local = Path.Combine(documents, path);
				Assert.True(SyncCore.Eventually(() => File.ReadAllText(local) == "in documents"), second.Describe(local));
			}
		}

		[Fact]
		public void ALocalDeleteEndsDeletedOnTheServer()
		{
			string name = NewName(".txt");
			string file = LocalFile(name, "to delete");
			// The item must be synced first, so the delete starts from a known, uploaded state.
			Assert.True(SyncCore.Eventually(() => ServerNames().Contains(name) && core.Item(file).IsSynced), core.Describe(file));

			File.Delete(file);

			Assert.True(SyncCore.Eventually(() => !ServerNames().Contains(name)), core.Describe(file));
		}

		[Fact]
		public void AServerDeleteEndsDeletedLocally()
		{
			string name = NewName(".txt");
			UploadToServer(name, "to delete");
			string file = Path.Combine(core.SyncFolder, name);
			Assert.True(SyncCore.Eventually(() => File.Exists(file)), core.Describe(file));

			// The delete is given the SHA-256 of the file's current content.
			storage.DeleteFile(ServerFile(name), Sha256("to delete"));

			Assert.True(SyncCore.Eventually(() => !File.Exists(file)), core.Describe(file));
		}

		[Fact]
		public void ALocalRenameEndsRenamedOnTheServer()
		{
			string name = NewName(".txt");
			string file = LocalFile(name, "to rename");
			Assert.True(SyncCore.Eventually(() => ServerNames().Contains(name) && core.Item(file).IsSynced), core.Describe(file));

			string newName = NewName(".txt");
			File.Move(file, Path.Combine(core.SyncFolder, newName));

			Assert.True(SyncCore.Eventually(() => ServerNames().Contains(newName) && !ServerNames().Contains(name)), core.Describe(Path.Combine(core.SyncFolder, newName)));
		}

		[Fact]
		public void ANewLocalFolderEndsCreatedOnTheServer()
		{
			string name = NewName(string.Empty);
			string folder = Path.Combine(core.SyncFolder, name);
			Directory.CreateDirectory(folder);

			Assert.True(SyncCore.Eventually(() => ServerNames().Contains(name)), core.Describe(folder));
		}

		[Fact]
		public void AServerFolderEndsCreatedLocallyAndItsServerMoveEndsMovedLocally()
		{
			string name = NewName(string.Empty);
			storage.CreateFolder(ServerFile(name));
			string folder = Path.Combine(core.SyncFolder, name);
			Assert.True(SyncCore.Eventually(() => Directory.Exists(folder)), core.Describe(folder));

			string newName = NewName(string.Empty);
			// A server-side rename of the folder. The local folder must end under the new name and
			// be gone from the old one.
			storage.MoveItem(ServerFile(name), ServerFile(newName), null);

			string moved = Path.Combine(core.SyncFolder, newName);
			Assert.True(SyncCore.Eventually(() => Directory.Exists(moved) && !Directory.Exists(folder)), core.Describe(moved));
		}

		[Fact]
		public void AFileChangedOnBothSidesPassesTheVersionConflictStatesAndKeepsBothVersions()
		{
			string name = NewName(".txt");
			string file = LocalFile(name, "first");
			Assert.True(SyncCore.Eventually(() => ServerNames().Contains(name) && core.Item(file).State == ItemState.Synced), core.Describe(file));
			Guid itemID = core.Item(file).ID;
			var states = new System.Collections.Concurrent.ConcurrentQueue<ItemState>();
			// Records every state the item passes through, so the conflict states can be checked
			// after the sync is done.
			core.Resolve<IItemManager>().ItemChanged += (sender, e) => { if (e.Item.ID == itemID) states.Enqueue(e.Item.State); };

			// both changes reach the item while the engine is held, as when the client was offline
			var engine = (IService)core.Resolve<ISyncEngine>();
			// While the engine is suspended, both changes are indexed but neither is synced, so
			// they meet as a conflict.
			engine.Suspend();
			File.WriteAllText(file, "changed locally");
			UploadToServer(name, "changed on the server");
			// Waits until the local change is seen as needing a new hash and the item's server
			// version carries the hash of the server content.
			Assert.True(SyncCore.Eventually(() => core.Item(file).State == ItemState.ShouldComputeLocalFileHash
				&& ((FileDto)core.Item(file)).ServerVersion.Metadata.Hash.ToString() == Sha256("changed on the server")), core.Describe(file));
			engine.Resume();

			// After the conflict, the server version ends in the original file and the local
			// content is kept in another file in the sync folder.
			Assert.True(SyncCore.Eventually(() => File.ReadAllText(file) == "changed on the server"
				&& Directory.GetFiles(core.SyncFolder).Any(f => f != file && File.ReadAllText(f) == "changed locally")), core.Describe(file));
			Assert.Contains(ItemState.ShouldResolveVersionConflict, states);
			Assert.Contains(ItemState.ShouldDownload, states);
		}

		[Fact]
		public void TheDownloadSpeedLimitOfTheConfigurationThrottlesTheTransferManager()
		{
			string name = NewName(".bin");
			// 48,000 ASCII characters, which is 48,000 bytes in UTF-8.
			string content = new string('x', 48000);
			UploadToServer(name, content);
			var parameters = new FileDownloadParameters(ServerFile(name), LocalPath.Create(Path.Combine(core.DataFolder, name)), content.Length,
				FileHash.CreateFromString(Sha256(content)), true, 0, null);

			// The first argument is the upload limit and the second the download limit, with 0
			// meaning no limit. At 16,000 bytes/s, 48,000 bytes need about 3 s, and the test
			// asserts at least 2.
			core.Configuration.SetSpeedLimits(new SpeedLimits(0, 16000));
			var watch = Stopwatch.StartNew();
			// DownloadFile is called directly, without the engine, into the data folder, which is
			// outside the synced folder.
			core.Resolve<IFileTransferManager>().DownloadFile(parameters, CancellationToken.None, null);

			Assert.True(watch.Elapsed >= TimeSpan.FromSeconds(2), "48 kB at 16 kB/s took " + watch.Elapsed);
			Assert.Equal(content, File.ReadAllText(Path.Combine(core.DataFolder, name)));
		}

		[Fact]
		public void PausingALimitedUploadFourTimesWhileItsBodyIsSentPausesAtOnceAndTheFileEndsUploaded()
		{
			// The upload limit slows the 2,000,000-byte upload enough for four pauses to land
			// while its body is being sent.
			core.Configuration.SetSpeedLimits(new SpeedLimits(SpeedLimitsConvertor.ConvertToBps(150), 0)); // the Bandwidth tab's upload limit
			var content = new byte[2000000];
			// A fixed seed gives the same random content on every run.
			new Random(31).NextBytes(content);
			string name = NewName(".bin");
			string file = Path.Combine(core.SyncFolder, name);
			File.WriteAllBytes(file, content);

			IService[] services = PauseSyncingServices();
			for (int pause = 1; pause <= 4; pause++)
			{
				// A round starts only when some, but not all, bytes remain, which means the upload
				// is in progress.
				Assert.True(SyncCore.Eventually(() =>
				{
					long remaining = core.Resolve<ISyncEngine>().GetSyncProgress().Upload.RemainingBytes;
					return remaining > 0 && remaining < content.Length;
				}, 20), "upload " + pause + " sent nothing");
				// The suspends run on a task so that a hanging suspend makes the 10 s wait fail
				// instead of blocking the test.
				var paused = System.Threading.Tasks.Task.Run(() => { foreach (IService service in services) service.Suspend(); });
				Assert.True(paused.Wait(TimeSpan.FromSeconds(10)), "pause " + pause + " did not end within 10 s");
				// The services are resumed in the reverse of the order they were suspended.
				foreach (IService service in services.Reverse())
				{
					service.Resume();
				}
			}

			Assert.True(SyncCore.Eventually(() => core.Item(file).IsSynced, 40), core.Describe(file));
			// The file is downloaded back and its SHA-256 compared, so a resumed upload that
			// corrupted or duplicated bytes fails here.
			AssertTheServerFileHolds(name, content);
		}

		[Fact]
		public void AnUploadPausedAfterItsTransferStateWasSavedResumesPastTheBytesTheServerHolds()
		{
			core.Configuration.SetSpeedLimits(new SpeedLimits(SpeedLimitsConvertor.ConvertToBps(150), 0));
			var content = new byte[6000000];
			new Random(34).NextBytes(content);
			string name = NewName(".bin");
			string file = Path.Combine(core.SyncFolder, name);
			File.WriteAllBytes(file, content);

			// the transfer state is saved 15 s into the upload, and 30 s at the earliest after the start
			Assert.True(SyncCore.Eventually(() => core.Item(file) != null
				&& core.Resolve<ISpoolManager>().FindSpoolFileInfo(core.Item(file).ID)?.EncryptedFileTransferState != null, 45), core.Describe(file));
			IService[] services = PauseSyncingServices();
			foreach (IService service in services)
			{
				service.Suspend();
			}
			long held = 0;
			// The server must hold more than 8 bytes of the file before resuming. `held` keeps the
			// last value for the failure message.
			Assert.True(SyncCore.Eventually(() => (held = storage.GetFileUploadInfo(ServerFile(name)).Data.UploadedFileSize) > 8, 10), "held " + held);
			// Removing the limit means a resume that continues from the held bytes finishes
			// quickly.
			core.Configuration.SetSpeedLimits(new SpeedLimits(0, 0));
			var watch = Stopwatch.StartNew();
			foreach (IService service in services.Reverse())
			{
				service.Resume();
			}

			// without a limit the rest goes at once: a failed resume waits 30 s and sends all
			Assert.True(SyncCore.Eventually(() => core.Item(file).IsSynced, 60), core.Describe(file));
			// A resume that fell back to resending everything would first wait 30 s, which exceeds
			// this 20 s bound.
			Assert.True(watch.Elapsed < TimeSpan.FromSeconds(20), "held " + held + ", the resumed upload took " + watch.Elapsed);
			AssertTheServerFileHolds(name, content);
		}

		public void Dispose()
		{
			core.Dispose();
		}

		/// <summary>"Pause syncing" and "Resume syncing": the services that SyncEngineApplicationService suspends and resumes.</summary>
		private IService[] PauseSyncingServices()
		{
			// These are the services that "Pause syncing" suspends. The tests resume them in the
			// reverse order.
			return new[] { (IService)core.Resolve<ISyncEngine>(), (IService)core.Resolve<ISpoolManager>(), (IService)core.Resolve<IServerIndexer>() };
		}

		private void AssertTheServerFileHolds(string name, byte[] content)
		{
			string downloaded = Path.Combine(core.DataFolder, name);
			core.Resolve<IFileTransferManager>().DownloadFile(new FileDownloadParameters(ServerFile(name), LocalPath.Create(downloaded), content.Length,
				FileHash.CreateFromString(Sha256(content)), true, 0, null), CancellationToken.None, null);
			// SHA-256 is compared rather than the content, because the files are binary.
			Assert.Equal(Sha256(content), Sha256(File.ReadAllBytes(downloaded)));
		}

		private static string NewName(string extension)
		{
			return "item-" + Guid.NewGuid().ToString("N").Substring(0, 12) + extension;
		}

		private string LocalFile(string name, string content)
		{
			string file = Path.Combine(core.SyncFolder, name);
			File.WriteAllText(file, content);
			return file;
		}

		private ServerPath ServerFile(string name)
		{
			// Each '/'-separated segment of the name becomes one segment of the path under the
			// user's sync folder.
			return ServerPath.CreateSyncFolderPath(core.UserID).Append(name.Split('/'));
		}

		private void UploadToServer(string name, string content)
		{
			UploadToServer(ServerFile(name), content);
		}

		private void UploadToServer(ServerPath path, string content)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(content);
			// The upload is declared with the content's byte length and SHA-256. Uploading to an
			// existing path gives that file a new server version.
			var info = new ServerFileInfo(path, false, DateTime.UtcNow, bytes.Length, FileHash.CreateFromString(Sha256(content)), 0);
			Assert.True(storage.UploadFile(info, new MemoryStream(bytes), null, null, CancellationToken.None).Data.IsCompleted);
		}

		private string[] ServerNames()
		{
			using (var listing = storage.BeginGetFolderEntries(ServerPath.CreateSyncFolderPath(core.UserID)))
			{
				// Only the sync folder's top-level entries are listed. SelectMany flattens the
				// listing's batches.
				return listing.Result.Data.SelectMany(b => b).Select(e => e.ServerPath.Name).ToArray();
			}
		}

		private static string Sha256(string content)
		{
			// The text is hashed as its UTF-8 bytes, the same bytes that UploadToServer sends.
			return Sha256(Encoding.UTF8.GetBytes(content));
		}

		private static string Sha256(byte[] content)
		{
			using (var sha = SHA256.Create())
			{
				// The result is the hash as 64 lowercase hex characters, two for each of the 32
				// bytes.
				return string.Concat(sha.ComputeHash(content).Select(b => b.ToString("x2")));
			}
		}
	}
}
