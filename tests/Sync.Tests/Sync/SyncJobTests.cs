using System;
using System.IO;
using Path = System.IO.Path;
using System.Linq;
using Sync.Common.Entities.FileSystem;
using Sync.Server.WebServices.StorageService.Client.StorageService;
using Sync.Tests.ServiceClients;
using Xunit;

namespace Sync.Tests.Sync
{
	/// <summary>
	/// The sync jobs end to end: the core as the application joins it, against the storage-server stand-in.
	/// </summary>
	public class SyncJobTests : IClassFixture<StorageServerFixture>, IDisposable
	{
		private readonly SyncCore core;
		private readonly IStorageServiceClient storage;

		public SyncJobTests(StorageServerFixture server)
		{
			core = new SyncCore(server);
			storage = core.Resolve<IStorageServiceClient>();
		}

		[Fact]
		public void ANewLocalFileEndsUploaded()
		{
			string name = "local-" + Guid.NewGuid().ToString("N") + ".txt";
			File.WriteAllText(Path.Combine(core.SyncFolder, name), "hello");

			Assert.True(SyncCore.Eventually(() => ServerNames().Contains(name)));
		}

		public void Dispose()
		{
			core.Dispose();
		}

		private string[] ServerNames()
		{
			using (var listing = storage.BeginGetFolderEntries(ServerPath.CreateSyncFolderPath(core.UserID)))
			{
				return listing.Result.Data.SelectMany(b => b).Select(e => e.ServerPath.Name).ToArray();
			}
		}
	}
}
