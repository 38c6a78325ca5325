/*
 * When the service starts, it compares two records of where the sync folder lives: top-level items
 * in the item repository, and mapping settings in the personalization repository. In each check,
 * InconsistensyFound is raised when the sync-folder entries are ambiguous. Otherwise the single
 * entry's local path is compared with the configured sync folder path, and
 * SyncFolderPathInconsistent is raised, carrying the repository's path, when they differ. Both
 * checks run one after the other, so a single start can raise several events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Utils.Extensions;
using Sync.Desktop.Core.Common.Services.Impl;
using Sync.Desktop.Core.Configuration;
using Sync.Desktop.Core.Items.Impl.Services.Repository;
using Sync.Desktop.Core.Items.Personalization;
using Sync.Desktop.Core.Items.Personalization.Impl;

namespace Sync.Desktop.Core.Application.Impl
{
    public class SyncFolderConfigurationCheckService : Service, ISyncFolderConfigurationCheckService
    {
        private readonly IItemRepository itemRepository;
        private readonly IPersonalizationRepository personalizationRepository;
        private readonly IConfigurationManager configurationManager;

        public SyncFolderConfigurationCheckService(IConfigurationManager configurationManager, IItemRepository itemRepository, IPersonalizationRepository personalizationRepository)
        {
            Guard.NotNull(configurationManager, "configurationManager");
            Guard.NotNull(itemRepository, "itemRepository");
            Guard.NotNull(personalizationRepository, "personalizationRepository");

            this.configurationManager = configurationManager;
            this.itemRepository = itemRepository;
            this.personalizationRepository = personalizationRepository;
        }

        public event EventHandler InconsistensyFound;
        public event EventHandler<SyncFolderPathInconsistencyEventArgs> SyncFolderPathInconsistent;

        protected override void DoStart()
        {
            CheckItemsConsistency();
            CheckMappingsConsistency();
        }

        private void CheckItemsConsistency()
        {
            // TakeWhile depends on the level ordering: it keeps items whose server path has at
            // most three segments and stops at the first item with four or more. Items with
            // segment counts 2, 3, 4, 3 yield only the first two.
            var mappedTopLevelItems = itemRepository.GetItemsOrderedByLevel().TakeWhile(i => ((Path)i.PathMapping.ServerPath).SegmentCount <= 3).ToList();
            if (mappedTopLevelItems.Count == 0)
            {
                return;
            }

            var syncFolderSettings = mappedTopLevelItems.Where(item => item.PathMapping.ServerPath.TopLevelFolderName.HasValue && item.PathMapping.ServerPath.TopLevelFolderName.Value == TopLevelFoldersName.SyncFolder).ToList();
            if (syncFolderSettings.Count == 0)
            {
                // No sync-folder item means there is nothing to compare, so the method returns
                // silently. The mappings check below treats zero sync-folder mappings as an
                // inconsistency instead.
                return;
            }

            // Two or more sync-folder items raise InconsistensyFound, and the path comparison is
            // skipped.
            if (syncFolderSettings.Count != 1)
            {
                this.RaiseEvent(InconsistensyFound);
                return;
            }

            CheckSyncFolderPathInconsistency(syncFolderSettings.Single().PathMapping.LocalPath);
        }

        private void CheckMappingsConsistency()
        {
            List<MappingSettingDto> mappings = personalizationRepository.GetMappingSettings().ToList();
            // An empty mapping list raises no event.
            if (mappings.Count == 0)
            {
                return;
            }

            var syncFolderSettings = mappings.Where(mapping => new ServerPath(mapping.ServerPath).IsSyncFolder).ToList();
            // Both zero and multiple sync-folder mappings raise InconsistensyFound, because the
            // test is Count != 1.
            if (syncFolderSettings.Count != 1)
            {
                this.RaiseEvent(InconsistensyFound);
                return;
            }

            CheckSyncFolderPathInconsistency(LocalPath.Create(syncFolderSettings.Single().LocalPath));
        }

        private void CheckSyncFolderPathInconsistency(LocalPath syncFolderPath)
        {
            LocalPath configuredSyncFolderPath = LocalPath.Create(configurationManager.SyncFolderPath);
            // Both sides are compared as Path values. The event carries the repository's path, not
            // the configured one.
            if ((Path)configuredSyncFolderPath != syncFolderPath)
            {
                this.RaiseEvent(SyncFolderPathInconsistent, new SyncFolderPathInconsistencyEventArgs(syncFolderPath));
            }
        }
    }
}
