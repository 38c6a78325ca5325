/*
 * Converts server file-system entries between web-service DTOs and domain entities. The two type
 * converters map the four entry kinds one to one in each direction. ToServerFileSystemEntryInfo
 * builds the matching entity subtype from a ServerFileSystemEntryDto: a file, a folder or a link,
 * with a separate branch for shares. Permissions are translated first so the file and folder
 * constructors can take them. When the DTO is a search hit, highlights are attached to the
 * finished result as a last step.
 */
using System;
using System.Linq;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Entities.Permissions;
using Sync.Common.Utils.Extensions;
using Sync.Server.WebServices.Common.Dto.Permissions;
using Sync.Server.WebServices.Common.Dto.Users;

namespace Sync.Server.WebServices.Common.Dto.Converters
{
    /// <summary>
    /// Extension methods for <see cref="ServerFileSystemEntryDto"/>.
    /// </summary>
    public static class ServerFileSystemEntryExtensions
    {
        /// <summary>
        /// Converts DTO object into entity.
        /// </summary>
        public static ServerFileSystemEntryType ToEntity(this ServerFileSystemEntryTypeDto entryType)
        {
            // Each of the four defined members has its own case; any other underlying value, such
            // as an out-of-range integer cast to the enum, reaches the default and throws.
            switch (entryType)
            {
                case ServerFileSystemEntryTypeDto.File:
                    return ServerFileSystemEntryType.File;

                case ServerFileSystemEntryTypeDto.Folder:
                    return ServerFileSystemEntryType.Folder;

                case ServerFileSystemEntryTypeDto.Link:
                    return ServerFileSystemEntryType.Link;

                case ServerFileSystemEntryTypeDto.Share:
                    return ServerFileSystemEntryType.Share;

                default:
                    throw new ArgumentOutOfRangeException("entryType");
            }
        }

        /// <summary>
        /// Converts entity object into DTO.
        /// </summary>
        public static ServerFileSystemEntryTypeDto ToDto(this ServerFileSystemEntryType entryType)
        {
            switch (entryType)
            {
                case ServerFileSystemEntryType.File:
                    return ServerFileSystemEntryTypeDto.File;

                case ServerFileSystemEntryType.Folder:
                    return ServerFileSystemEntryTypeDto.Folder;

                case ServerFileSystemEntryType.Link:
                    return ServerFileSystemEntryTypeDto.Link;

                case ServerFileSystemEntryType.Share:
                    return ServerFileSystemEntryTypeDto.Share;

                default:
                    throw new ArgumentOutOfRangeException("entryType");
            }
        }

        /// <summary>
        /// Converts DTO object into server entry info.
        /// </summary>
        public static ServerFileSystemEntryInfo ToServerFileSystemEntryInfo(this ServerFileSystemEntryDto itemDto)
        {
            // Shares return early through ToServerShareInfo, so they get no permission list and no
            // highlights.
            if (itemDto.Type == ServerFileSystemEntryTypeDto.Share)
                return itemDto.ToServerShareInfo();

            var path = new ServerPath(itemDto.Path);
            // Permissions are built only for files and folders; a null DTO list or a link entry
            // gives null instead of an empty list. Each grantee DTO becomes a Permission on the
            // entry's own path, with the entry kind passed as File or Folder and the grantee type
            // and status converted to entities.
            var permissions =
                itemDto.Permissions == null
                || itemDto.Type.IsOneOf(ServerFileSystemEntryTypeDto.File, ServerFileSystemEntryTypeDto.Folder) == false
                    ? null
                    : itemDto.Permissions.Select(
                        p =>
                            new Permission(path,
                                itemDto.Type == ServerFileSystemEntryTypeDto.File
                                    ? FileSystemEntryType.File
                                    : FileSystemEntryType.Folder,
                                p.Identity,
                                p.PermissionLevel,
                                p.IsLinked,
                                true,
                                null,
                                p.OwnerDisplayName,
                                p.GranteeDisplayName,
                                null,
                                null,
                                null,
                                false,
                                p.GranteeType.ToEntity(),
                                p.GranteeStatus.ToEntity(),
                                p.IsInheritedFromGroup,
                                p.IsGranteeNotified)).ToList();

            ServerFileSystemEntryInfo result = null;
            // This switch has no default; a type value outside File, Folder and Link leaves result
            // null, and that null is returned.
            switch (itemDto.Type)
            {
                case ServerFileSystemEntryTypeDto.File:
                    // A lock is created only when LockDate has a value; the locker identity and
                    // name are used just in that case.
                    var fileLock = itemDto.LockDate.HasValue
                        ? new ServerFileLock(path, itemDto.LockerIdentity, itemDto.LockerDisplayName,
                            itemDto.LockDate.Value)
                        : null;
                    // A version number of 0 is read as 1: VersionNumber 0 gives version 1, while 5
                    // stays 5.
                    var fileVersion = itemDto.VersionNumber == 0 ? 1 : itemDto.VersionNumber;
                    var fileDetails = new ServerFileDetails(itemDto.CommentCount, fileLock);
                    // The hash string is parsed by FileHash.CreateFromString before the file info
                    // is built.
                    result = new ServerFileInfo(path, itemDto.IsDeleted, itemDto.LastModifiedDate, itemDto.Size, FileHash.CreateFromString(itemDto.Hash), fileVersion, null, itemDto.Tags, permissions, fileDetails, itemDto.UploadDate);
                    break;

                case ServerFileSystemEntryTypeDto.Folder:
                    result = new ServerFolderInfo(path, itemDto.IsDeleted, itemDto.Tags, null, permissions, itemDto.UploadDate);
                    break;

                case ServerFileSystemEntryTypeDto.Link:
                    // The link target is a second ServerPath built from TargetPath. The sync flag
                    // is true for anything not equal to false, such as a null value; only an
                    // explicit false gives false.
                    result = new ServerLinkInfo(path, new ServerPath(itemDto.TargetPath), !false.Equals(itemDto.IsSyncedByDefault), itemDto.Tags, null);
                    break;
            }

            // Highlights are applied after the switch so every non-null entity kind goes through
            // the same step.
            itemDto.ConfigureHighlights(result);

            return result;
        }

        static ServerFileSystemEntryInfo ToServerShareInfo(this ServerFileSystemEntryDto itemDto)
        {
            // A share is addressed by TargetPath, not Path, and its date is the current UTC time
            // at conversion rather than a value from the DTO.
            return new ServerShareInfo(new ServerPath(itemDto.TargetPath), itemDto.IsDeleted, itemDto.IsGranteeNotified, itemDto.PermissionLevel.ToEntity(), DateTime.UtcNow, null, null, null);
        }

        static void ConfigureHighlights(this ServerFileSystemEntryDto itemDto, ServerFileSystemEntryInfo resultItem)
        {
            var searchDto = itemDto as SearchEntryDto;
            // Runs only for SearchEntryDto instances and only when a result was built; all other
            // DTOs are left without highlights.
            if (resultItem != null && searchDto != null)
            {
                var highlights = searchDto.Highlights.Select(s =>
                {
                    // Each highlight must hold exactly two elements, which become the two
                    // arguments of HighlightStruct; any other count aborts the whole conversion
                    // with an exception.
                    if (s.Count() != 2)
                        throw new Exception("Highlighting struct is malformed");

                    return new HighlightStruct(s[0], s[1]);
                }).ToList();

                resultItem.Highlights = highlights;
                // When the highlight list is empty, the entry is flagged as content-highlighted
                // instead.
                if (!highlights.Any())
                    resultItem.IsContentHighlighted = true;
            }
        }
    }
}
