/*
 * Holds one ItemVersionType of a file with FileMetadata, starting from FileMetadata.Default, and
 * converts to and from FileVersionDto through the base version's load and copy logic.
 */
using Sync.Common.Entities.FileSystem;
using Sync.Common.Contracts;
using Sync.Desktop.Core.Items.Dto;

namespace Sync.Desktop.Core.Items.Impl.Entities
{
    internal class FileVersion : ItemVersion<FileMetadata>, IInternalFileVersion
    {
        #region Constructors

        public FileVersion(ItemVersionType type)
            : base(type, FileMetadata.Default)
        {
        }

        #endregion

        #region Properties

        public bool IsUndetermined
        {
            get
            {
                // && binds tighter than ||, so this is true when state and hash disagree: Exists
                // with a null hash, or any other state with a hash present.
                return State == ItemVersionState.Exists && Metadata.Hash == null ||
                       State != ItemVersionState.Exists && Metadata.Hash != null;
            }
        }

        #endregion

        #region Methods

        public void LoadFromDto(FileVersionDto fileVersionDto)
        {
            Guard.NotNull(fileVersionDto, nameof(fileVersionDto));
            base.LoadFromDto(fileVersionDto);
        }

        public FileVersionDto ConvertToDto()
        {
            var fileVersionDto = new FileVersionDto();
            CopyToDto(fileVersionDto);
            return fileVersionDto;
        }

        protected override FileMetadata GetDefaultMetadata()
        {
            return FileMetadata.Default;
        }

        #endregion
    }
}
