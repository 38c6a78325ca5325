/*
 * Internal file version that can be loaded from a FileVersionDto and converted back to one.
 */
using Sync.Common.Entities.FileSystem;
using Sync.Desktop.Core.Items.Dto;

namespace Sync.Desktop.Core.Items.Impl.Entities
{
    internal interface IInternalFileVersion : IFileVersion, IInternalItemVersion<FileMetadata>
    {
        void LoadFromDto(FileVersionDto fileVersionDto);
        FileVersionDto ConvertToDto();
    }
}
