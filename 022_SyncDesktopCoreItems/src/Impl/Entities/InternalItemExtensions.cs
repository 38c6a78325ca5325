using System.Collections.Generic;
using System.Linq;
using Sync.Common.Contracts;
using Sync.Desktop.Core.Items.Dto;

namespace Sync.Desktop.Core.Items.Impl.Entities
{
    internal static class InternalItemExtensions
    {
        #region Public methods

        /// <summary>
        /// Converts <paramref name="item"/> to DTO.
        /// </summary>
        /// <param name="item">The item to be converted to DTO. Can be <c>null</c>.</param>
        /// <returns>An <see cref="ItemDto"/> object corresponding to <paramref name="item"/>, or <c>null</c> if <paramref name="item"/> is <c>null</c>.</returns>
        public static ItemDto ToItemDto(this IInternalItem item)
        {
            return item?.ConvertToDto();
        }

        /// <summary>
        /// Converts an enumerable of internal items to an array of DTOs.
        /// </summary>
        /// <param name="items">An enumerable of internal items to be converted. Cannot be <c>null</c>.</param>
        /// <returns>An array of <see cref="ItemDto"/>s corresponding to <paramref name="items"/>.</returns>
        public static ItemDto[] ToItemDtoArray(this IEnumerable<IInternalItem> items)
        {
            Guard.NotNull(items, nameof(items));

            return items.Select(item => item.ConvertToDto()).ToArray();
        }

        /// <summary>
        /// Converts <paramref name="folder"/> to DTO.
        /// </summary>
        /// <param name="folder">The folder to be converted to DTO. Can be <c>null</c>.</param>
        /// <returns>An <see cref="FolderDto"/> object corresponding to <paramref name="folder"/>, or <c>null</c> if <paramref name="folder"/> is <c>null</c>.</returns>
        public static FolderDto ToFolderDto(this IInternalFolder folder)
        {
            return (FolderDto)folder?.ConvertToDto();
        }

        /// <summary>
        /// Converts an enumerable of internal folders to an array of DTOs.
        /// </summary>
        /// <param name="folders">An enumerable of internal folders to be converted. Cannot be <c>null</c>.</param>
        /// <returns>An array of <see cref="FolderDto"/>s corresponding to <paramref name="folders"/>.</returns>
        public static FolderDto[] ToFolderDtoArray(this IEnumerable<IInternalFolder> folders)
        {
            Guard.NotNull(folders, nameof(folders));

            return folders.Select(folder => (FolderDto)folder.ConvertToDto()).ToArray();
        }

        /// <summary>
        /// Converts <paramref name="file"/> to DTO.
        /// </summary>
        /// <param name="file">The file to be converted to DTO. Can be <c>null</c>.</param>
        /// <returns>An <see cref="FileDto"/> object corresponding to <paramref name="file"/>, or <c>null</c> if <paramref name="file"/> is <c>null</c>.</returns>
        public static FileDto ToFileDto(this IInternalFile file)
        {
            return (FileDto)file?.ConvertToDto();
        }

        /// <summary>
        /// Converts an enumerable of internal files to an array of DTOs.
        /// </summary>
        /// <param name="files">An enumerable of internal files to be converted. Cannot be <c>null</c>.</param>
        /// <returns>An array of <see cref="FileDto"/>s corresponding to <paramref name="files"/>.</returns>
        public static FileDto[] ToFileDtoArray(this IEnumerable<IInternalFile> files)
        {
            Guard.NotNull(files, nameof(files));

            return files.Select(x => (FileDto)x.ConvertToDto()).ToArray();
        }

        #endregion
    }
}
