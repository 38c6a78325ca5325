/*
 * Adds a mapping and a selective-sync setting through their managers and saves them. It then
 * removes and re-adds each one before saving again, and fresh managers over the same
 * PersonalizationRepository must still find both.
 */
using System;
using System.IO;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Entities.Identities;
using Sync.Desktop.Core.Common.Repository.Impl;
using Sync.Desktop.Core.Items;
using Sync.Desktop.Core.Items.Impl.Entities;
using Sync.Desktop.Core.Items.Personalization;
using Sync.Desktop.Core.Items.Personalization.Impl;
using Xunit;
using Path = System.IO.Path;

namespace Sync.Tests.Configuration
{
    /// <summary>
    /// The mapping and selective sync settings kept in Personalization.db.
    /// </summary>
    public class PersonalizationSettingsTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "config-personalization-" + Guid.NewGuid().ToString("N"));

        [Fact]
        public void ASettingRemovedAndAddedAgainBeforeItIsSavedIsStillStored()
        {
            // The repository's configuration provider comes from a signed-in configuration on the
            // temp folder.
            var repository = new PersonalizationRepository(new DbConnectionFactory(), new PersonalizationDbConfigurationProvider(TestConfigurations.SignedIn(folder)));
            repository.Start();
            var user = new GuidIdentity(Guid.NewGuid());
            var localPath = LocalPath.Create(Path.Combine(folder, "Documents"));
            var serverPath = ServerPath.CreateSyncFolderPath(user).Append("docs");
            var mapping = new MappingSetting(localPath, serverPath, ServerPath.CreateFileSpacePath(user), MappingState.Initial);
            var selectiveSync = new SelectiveSyncSetting(serverPath, ServerPath.CreateFileSpacePath(user), SelectiveSyncState.Disabled);
            var mappings = new MappingSettingsManager(repository);
            var selectiveSyncSettings = new SelectiveSyncSettingsManager(repository);
            mappings.AddOrUpdate(mapping);
            mappings.SaveChanges();
            selectiveSyncSettings.AddOrUpdate(selectiveSync);
            selectiveSyncSettings.SaveChanges();

            // Remove followed by AddOrUpdate of the same setting, with no save in between, must
            // not lose the row on the next SaveChanges.
            mappings.Remove(localPath);
            mappings.AddOrUpdate(mapping);
            mappings.SaveChanges();
            // The key repeats the selective-sync setting's server path and file space path, with
            // the Folder entry type, so it names the same setting.
            var key = new ServerItemKey(serverPath, ServerPath.CreateFileSpacePath(user), FileSystemEntryType.Folder);
            selectiveSyncSettings.Remove(key);
            selectiveSyncSettings.AddOrUpdate(selectiveSync);
            selectiveSyncSettings.SaveChanges();

            MappingSetting stored;
            // New managers hold no pending changes, so both lookups show what the repository has
            // stored.
            Assert.True(new MappingSettingsManager(repository).TryGet(localPath, out stored));
            Assert.True(new SelectiveSyncSettingsManager(repository).Contains(key));
            repository.Stop();
        }

        public void Dispose()
        {
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
