/*
 * Folder counterpart of the file version: one ItemVersionType carrying FolderMetadata, starting
 * from FolderMetadata.Default, loaded from and converted to FolderVersionDto.
 */
using Sync.Common.Entities.FileSystem;
using Sync.Common.Contracts;
using Sync.Desktop.Core.Items.Dto;

namespace Sync.Desktop.Core.Items.Impl.Entities
{
    internal class FolderVersion : ItemVersion<FolderMetadata>, IInternalFolderVersion
    {
        #region Constructors

        public FolderVersion(ItemVersionType type)
            : base(type, FolderMetadata.Default)
        {
        }

        #endregion

        #region Methods

        public void LoadFromDto(FolderVersionDto folderVersionDto)
        {
            Guard.NotNull(folderVersionDto, nameof(folderVersionDto));
            base.LoadFromDto(folderVersionDto);
        }

        /// <summary>
        /// Declared with new, so it hides a base ConvertToDto; callers holding the base type get
        /// the base method, not this one.
        /// </summary>
        public new FolderVersionDto ConvertToDto()
        {
            var folderVersionDto = new FolderVersionDto();
            CopyToDto(folderVersionDto);
            return folderVersionDto;
        }

        protected override FolderMetadata GetDefaultMetadata()
        {
            return FolderMetadata.Default;
        }

        #endregion
    }
}
