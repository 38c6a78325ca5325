/*
 * Prepares mapping folders on the Mac platform by marking them Hidden through the injected file
 * system, and leaves folders unchanged when their attributes and permissions would be removed.
 */
using System.IO;
using Sync.Common.Entities.FileSystem;
using Sync.Desktop.Core.Common.IO;
using Sync.Desktop.Core.Items;

namespace Sync.Desktop.Core.Engine.Impl
{
    public class MacMappingApplicationDataManager : MappingApplicationDataManager
    {
        public MacMappingApplicationDataManager(IItemManager itemManager, IFileSystem fileSystem)
            : base(itemManager, fileSystem)
        {
        }

        protected override void EnsureMappingFolderAttributesAndPermissions(LocalPath applicationDataFolder)
        {
            // The cast passes the folder as a plain string path.
            this.FileSystem.SetFolderAttributes((string)applicationDataFolder, FileAttributes.Hidden);
        }

        /// <summary>
        /// The empty body leaves the Hidden attribute in place.
        /// </summary>
        protected override void RemoveFolderAttributesAndPermissions(LocalPath mappingFolder)
        {
        }
    }
}
