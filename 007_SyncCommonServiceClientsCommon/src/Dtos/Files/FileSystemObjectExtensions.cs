/*
 * Converts file system DTOs into entities. The base-type overload dispatches on the runtime type
 * to the FileDto or FolderDto overload. Each of those copies the shared fields into a File or
 * Folder and converts TrashInfo only when it is non-null. Every overload checks its argument for
 * null with Guard first.
 */
using Sync.Common.Contracts;
using Sync.Common.Entities.Files;
using Sync.Common.Utils;

namespace Sync.Common.ServiceClients.Common.Dtos.Files
{
    public static class FileSystemObjectExtensions
    {
        public static FileSystemObject ToEntity(this FileSystemObjectDto dto)
        {
            Guard.NotNull(dto, "dto");
            // The lambdas call the FileDto and FolderDto overloads, chosen at compile time by the
            // static type, so this does not recurse. A subclass other than FileDto or FolderDto
            // reaches OtherwiseThrow.
            return Switch<FileSystemObject>.OnType(dto)
                                           .Case<FileDto>(fileDto =>
                                           {
                                               return fileDto.ToEntity();
                                           })
                                           .Case<FolderDto>(folderDto =>
                                           {
                                               return folderDto.ToEntity();
                                           })
                                           .OtherwiseThrow("Invalid file system object.").Result;
        }

        public static File ToEntity(this FileDto dto)
        {
            Guard.NotNull(dto, "dto");
            // A null TrashInfo passes null to the entity instead of calling the private TrashDto
            // mapper, whose Guard would throw.
            return new File(dto.ID, dto.Path, dto.IsTrashed, dto.OwnerPath, dto.TrashInfo != null ? dto.TrashInfo.ToEntity() : null);
        }

        public static Folder ToEntity(this FolderDto dto)
        {
            Guard.NotNull(dto, "dto");
            return new Folder(dto.ID, dto.Path, dto.IsTrashed, dto.OwnerPath, dto.TrashInfo != null ? dto.TrashInfo.ToEntity() : null);
        }

        private static TrashInfo ToEntity(this TrashDto dto)
        {
            Guard.NotNull(dto, "dto");
            return new TrashInfo(dto.TrashedOn);
        }
    }
}
