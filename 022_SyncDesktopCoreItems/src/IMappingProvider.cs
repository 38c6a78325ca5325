/*
 * Read-only mapping queries: all mappings, prepared mappings, and the mapping that contains a
 * given local path.
 */
using Sync.Common.Entities.FileSystem;
using Sync.Desktop.Core.Items.Dto;

namespace Sync.Desktop.Core.Items
{
    public interface IMappingProvider
    {
        MappingDto[] GetMappings();
        MappingDto[] GetPreparedMappings();
        MappingDto FindContainingMapping(LocalPath localPath);
    }
}
