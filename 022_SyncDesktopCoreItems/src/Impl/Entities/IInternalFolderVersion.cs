/*
 * Internal folder version that can be loaded from a FolderVersionDto and converted back to one.
 */
using Sync.Common.Entities.FileSystem;
using Sync.Desktop.Core.Items.Dto;

namespace Sync.Desktop.Core.Items.Impl.Entities
{
    internal interface IInternalFolderVersion : IFolderVersion, IInternalItemVersion<FolderMetadata>
    {
        void LoadFromDto(FolderVersionDto folderVersionDto);
        FolderVersionDto ConvertToDto();
    }
}
