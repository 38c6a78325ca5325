using System.IO;
using System.Linq;
using Sync.Common.Entities.Policies;
using Sync.Desktop.Core.Application;
using Sync.Desktop.Core.Indexer.Local;
using Sync.Desktop.Core.Items;
using Sync.Desktop.Core.Policies;
using Sync.Tests.ServiceClients;
using Xunit;
using Path = System.IO.Path;

namespace Sync.Tests.SyncJobs
{
	/// <summary>T1: once a second top-level folder is mapped and prepared, the application is no longer syncing.</summary>
	public class MappedFolderStatusTests
	{
		[Fact]
		public void APreparedSecondMappedFolderLeavesNothingToSync()
		{
			string policyFile = Path.GetTempFileName();
			File.WriteAllText(policyFile, "{\"rules\":[{\"type\":\"folder\",\"relative_path\":\"desktop\",\"is_synced\":true}]}");
			using (var server = new StorageServerFixture("--policy \"" + policyFile + "\""))
			using (var core = new SyncCore(server))
			{
				var policies = core.Resolve<IPolicyManager>();
				Assert.True(SyncCore.Eventually(() => policies.HasAdminPolicy, 30));
				string desktop = Path.Combine(core.DataFolder, "Desktop");
				Directory.CreateDirectory(Path.Combine(desktop, ".Sync")); // the app data folder, as a client that mapped it before leaves it
				core.Resolve<IApplicationSettingsManager>().GetSettings().DesktopFolderPath = desktop;
				policies.SaveAndApplyFolderPolicy(policies.GetPolicy(PolicyType.Admin).GetFolderRuleSetCopy(), true);

				// prepared, the mapping gets its spool folder in the watched app data folder, and is indexed
				var items = core.Resolve<IItemManager>();
				var indexer = core.Resolve<ILocalIndexer>();
				Assert.True(SyncCore.Eventually(() => items.GetPreparedMappings().Any(m => (string)m.LocalPath == desktop)
					&& Directory.Exists(Path.Combine(desktop, ".Sync", "Spool Files")) && indexer.AllMappedFoldersAreIndexed, 30));
				// SyncEngineApplicationService.IsSyncing
				Assert.True(SyncCore.Eventually(() => !(items.IsSyncNeeded || indexer.IsIndexingInProgress), 30));
			}
			File.Delete(policyFile);
		}
	}
}
