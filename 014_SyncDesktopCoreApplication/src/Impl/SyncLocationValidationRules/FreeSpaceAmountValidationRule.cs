/*
 * Rejects a sync location whose drive lacks free space for the total size of all items in the item
 * repository plus a 10% margin.
 */
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Desktop.Core.Common.IO;
using Sync.Desktop.Core.Items.Impl.Services.Repository;
using Sync.Desktop.Resources;

namespace Sync.Desktop.Core.Application.Impl.SyncLocationValidationRules
{
    public class FreeSpaceAmountValidationRule : ILocalPathValidationRule
    {
        private const double FreeSpaceCoeff = 1.1;
        private readonly IItemRepository itemRepository;
        private readonly IFileSystem fileSystem;

        public FreeSpaceAmountValidationRule(IItemRepository itemRepository, IFileSystem fileSystem)
        {
            Guard.NotNull(itemRepository, "itemRepository");
            Guard.NotNull(fileSystem, "fileSystem");

            this.itemRepository = itemRepository;
            this.fileSystem = fileSystem;
        }

        public bool IsValid(LocalPath localPath)
        {
            Guard.NotNull(localPath, "localPath");

            var drive = fileSystem.GetDriveInfo((string)localPath);

            // The repository total is compared in the same units as drive free space. For example,
            // a total of 1,000 MB needs at least 1,100 MB free.
            if (itemRepository.GetOveralFileSize() * FreeSpaceCoeff > drive.FreeSpace)
                return false;

            return true;
        }
    }
}
