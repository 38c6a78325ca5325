/*
 * Finds where spool files for a local path live: it asks the mapping application data manager for
 * the application data folder that contains the path and appends the "Spool Files" subfolder name
 * to it. It only derives the path and does not itself create anything.
 */
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;

namespace Sync.Desktop.Core.Engine.Impl
{
    public sealed class SpoolFolderLocator : ISpoolFolderLocator
    {
        private readonly IMappingApplicationDataManager mappingApplicationDataManager;

        public SpoolFolderLocator(
            IMappingApplicationDataManager mappingApplicationDataManager)
        {
            Guard.NotNull(mappingApplicationDataManager, "mappingApplicationDataManager");

            this.mappingApplicationDataManager = mappingApplicationDataManager;
        }

        public LocalPath GetSpoolFolderByPath(LocalPath filePath)
        {
            Guard.NotNull(filePath, "filePath");

            return mappingApplicationDataManager
                .FindApplicationDataFolderByPath(filePath)
                .Append(MappingApplicationDataFolders.SpoolFiles);
        }
    }
}
