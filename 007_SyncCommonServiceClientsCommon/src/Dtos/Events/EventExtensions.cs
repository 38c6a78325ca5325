/*
 * Turns server event DTOs into domain event objects. ToServerEvent switches on the event type and
 * passes the DTO to a per-type converter. Most converters then switch on the action to pick a
 * factory, which builds the matching event class together with its payload: file info, permission,
 * lock, unlock request or comment. The event type and action mappers are used by those factories
 * and are also public. Nothing is stored between calls, and each result is built only from the DTO
 * passed in.
 */
using System;
using Sync.Common.Contracts;
using Sync.Common.Entities;
using Sync.Common.Entities.Events;
using Sync.Common.Entities.Events.ClientCommands;
using Sync.Common.Entities.Events.FileSpace;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Entities.Identities;
using Sync.Common.Entities.Permissions;
using Sync.Common.ServiceClients.Common.Dtos.Contacts;
using Sync.Common.ServiceClients.Common.Dtos.Permissions;

namespace Sync.Common.ServiceClients.Common.Dtos.Events
{
    public static class EventExtensions
    {
        /// <summary>
        /// EventTypeDto.Command has a mapping in ToEntity but no case in this switch, so a command
        /// event reaches the default and throws ArgumentException.
        /// </summary>
        public static IServerEvent ToServerEvent(this EventDto source)
        {
            Guard.NotNull(source, "source");

            switch (source.Type)
            {
                case EventTypeDto.File:
                    return ConvertFileEvent(source);

                case EventTypeDto.Folder:
                    return ConvertFolderEvent(source);

                case EventTypeDto.Permission:
                    return ConvertPermissionEvent(source);

                case EventTypeDto.Link:
                    return ConvertLinkEvent(source);

                case EventTypeDto.Lock:
                    return ConvertLockEvent(source);

                case EventTypeDto.UnlockRequest:
                    return ConvertUnlockRequestEvent(source);

                case EventTypeDto.Comment:
                    return ConvertCommentEvent(source);

                default:
                    throw new ArgumentException("Invalid type.");
            }
        }

        /// <summary>
        /// Maps the seven types that ToServerEvent converts, and Command as well. An event's type
        /// can therefore be mapped even when the event itself cannot be converted.
        /// </summary>
        public static EventType ToEntity(this EventTypeDto eventType)
        {
            switch (eventType)
            {
                case EventTypeDto.File:
                    return EventType.File;

                case EventTypeDto.Folder:
                    return EventType.Folder;

                case EventTypeDto.Permission:
                    return EventType.Permission;

                case EventTypeDto.Link:
                    return EventType.Link;

                case EventTypeDto.Lock:
                    return EventType.Lock;

                case EventTypeDto.Comment:
                    return EventType.Comment;

                case EventTypeDto.UnlockRequest:
                    return EventType.UnlockRequest;

                case EventTypeDto.Command:
                    return EventType.Command;

                default:
                    throw new ArgumentOutOfRangeException("eventType");
            }
        }

        /// <summary>
        /// Factories call this to put the action on events that keep one. For example, a file event
        /// received as Restored is built with ServerEventAction.Restored.
        /// </summary>
        public static ServerEventAction ToEntity(this EventActionDto action)
        {
            switch (action)
            {
                case EventActionDto.Created:
                    return ServerEventAction.Created;

                case EventActionDto.Deleted:
                    return ServerEventAction.Deleted;

                case EventActionDto.Updated:
                    return ServerEventAction.Updated;

                case EventActionDto.Restored:
                    return ServerEventAction.Restored;

                case EventActionDto.Moved:
                    return ServerEventAction.Moved;

                case EventActionDto.Expired:
                    return ServerEventAction.Expired;

                default:
                    throw new ArgumentOutOfRangeException("action");
            }
        }

        private static ServerFileSpaceEvent ConvertFileEvent(EventDto source)
        {
            // Created, Updated and Restored share one factory, which builds a FileEvent with full
            // file info; the mapped action on that event tells them apart. Expired and any other
            // action throw.
            switch (source.Action)
            {
                case EventActionDto.Created:
                case EventActionDto.Updated:
                case EventActionDto.Restored:
                    return CreateFileEvent(source);

                case EventActionDto.Deleted:
                    return CreateFileDeletedEvent(source);

                case EventActionDto.Moved:
                    return CreateFileMovedEvent(source);

                default:
                    throw new ArgumentException(string.Format("Invalid action: '{0}'.", source.Action));
            }
        }

        private static FileEvent CreateFileEvent(EventDto source)
        {
            // LastModifiedDate and FileSize are unwrapped with .Value below, so both have to be
            // present before any object is built.
            Guard.NotNull(source.LastModifiedDate, "source", "source.LastModifiedDate != null");
            Guard.NotNull(source.FileSize, "source", "source.FileSize != null");

            // The same ServerPath instance is passed to both the file info and the event.
            var sourcePath = new ServerPath(source.Path);
            // isDeleted is fixed to false because deletions go through CreateFileDeletedEvent
            // instead. A missing version number becomes 0, and the hash string is parsed by
            // FileHash.CreateFromString.
            var fileInfo = new ServerFileInfo(
                serverPath: sourcePath,
                isDeleted: false,
                lastModifiedDate: source.LastModifiedDate.Value,
                size: source.FileSize.Value,
                hash: FileHash.CreateFromString(source.Hash),
                versionNumber: source.VersionNumber.GetValueOrDefault(0)
            );
            return new FileEvent(
                path: sourcePath,
                revision: source.Revision,
                action: source.Action.ToEntity(),
                fileInfo: fileInfo,
                date: source.Date,
                userIdentity: source.UserIdentity,
                userDisplayName: source.UserDisplayName
            );
        }

        /// <summary>
        /// A deleted file carries only its path, revision, date and acting user. It has no file
        /// info and no action field.
        /// </summary>
        private static FileDeletedEvent CreateFileDeletedEvent(EventDto source)
        {
            var sourcePath = new ServerPath(source.Path);
            return new FileDeletedEvent(
                path: sourcePath,
                revision: source.Revision,
                date: source.Date,
                userIdentity: source.UserIdentity,
                userDisplayName: source.UserDisplayName
            );
        }

        private static MoveEvent CreateFileMovedEvent(EventDto source)
        {
            // A move takes OldPath as well as Path. Unlike the other file events, it carries no
            // user identity or display name.
            return new MoveEvent(
                entryType: FileSystemEntryType.File,
                path: new ServerPath(source.Path),
                oldPath: new ServerPath(source.OldPath),
                revision: source.Revision,
                date: source.Date
            );
        }

        private static ServerFileSpaceEvent ConvertFolderEvent(EventDto source)
        {
            // Folders have no Updated case, so an Updated folder event throws like any other
            // unhandled action. Deleted goes through the same factory as Created and Restored, and
            // only the mapped action tells them apart.
            switch (source.Action)
            {
                case EventActionDto.Created:
                case EventActionDto.Deleted:
                case EventActionDto.Restored:
                    return CreateFolderEvent(source);

                case EventActionDto.Moved:
                    return CreateFolderMovedEvent(source);

                default:
                    throw new ArgumentException(string.Format("Invalid action: '{0}'.", source.Action));
            }
        }

        private static FolderEvent CreateFolderEvent(EventDto source)
        {
            // A folder event carries no payload beyond path, revision, action, date and acting
            // user.
            return new FolderEvent(
                path: new ServerPath(source.Path),
                revision: source.Revision,
                action: source.Action.ToEntity(),
                date: source.Date,
                userIdentity: source.UserIdentity,
                userDisplayName: source.UserDisplayName
            );
        }

        private static MoveEvent CreateFolderMovedEvent(EventDto source)
        {
            // Same as the file move, except that the entry type is Folder.
            return new MoveEvent(
                entryType: FileSystemEntryType.Folder,
                path: new ServerPath(source.Path),
                oldPath: new ServerPath(source.OldPath),
                revision: source.Revision,
                date: source.Date
            );
        }

        private static ServerFileSpaceEvent ConvertPermissionEvent(EventDto source)
        {
            // Updated reuses the create factory, so an updated permission arrives as a full
            // PermissionEvent carrying the new level. Deleted and Expired each get their own event
            // class.
            switch (source.Action)
            {
                case EventActionDto.Created:
                case EventActionDto.Updated:
                    return CreatePermissionEvent(source);

                case EventActionDto.Deleted:
                    return CreatePermissionDeletedEvent(source);

                case EventActionDto.Expired:
                    return CreatePermissionExpiredEvent(source);

                default:
                    throw new ArgumentException(string.Format("Invalid action: '{0}'.", source.Action));
            }
        }

        private static PermissionEvent CreatePermissionEvent(EventDto source)
        {
            // TargetType and PermissionLevel are unwrapped with .Value below, so both have to be
            // present.
            Guard.NotNull(source.TargetType, "source", "source.TargetType != null");
            Guard.NotNull(source.PermissionLevel, "source", "source.PermissionLevel != null");

            // A missing UserType becomes default(ContactTypeDto), which is the value 0. If 0 is
            // not one of the mapped members, ToEntity below throws.
            var contactType = source.UserType.GetValueOrDefault();

            var sourcePath = new ServerPath(source.Path);
            // Permissions built from events always have isDirect set to false, and a missing
            // IsLinked becomes false. A null or empty LinkPath gives a null link path instead of a
            // ServerPath over an empty string. OwnerDisplayName is passed to both the permission
            // and the event.
            return new PermissionEvent(
                path: sourcePath,
                revision: source.Revision,
                action: source.Action.ToEntity(),
                permission: new Permission(
                    path: sourcePath,
                    targetType: source.TargetType.Value.ToEntity(),
                    granteeIdentity: source.GranteeIdentity,
                    permissionLevel: source.PermissionLevel.Value.ToEntity(),
                    isLinked: source.IsLinked.GetValueOrDefault(),
                    isDirect: false,
                    ownerDisplayName: source.OwnerDisplayName,
                    granteeType: contactType.ToEntity()
                ),
                granteeName: source.GranteeDisplayName,
                ownerName: source.OwnerDisplayName,
                date: source.Date,
                userIdentity: source.UserIdentity,
                userDisplayName: source.UserDisplayName,
                linkPath: string.IsNullOrEmpty(source.LinkPath) ? null : new ServerPath(source.LinkPath)
            );
        }

        private static PermissionDeletedEvent CreatePermissionDeletedEvent(EventDto source)
        {
            // Only TargetType is required here; no permission level is read for a removed
            // permission.
            Guard.NotNull(source.TargetType, "source", "source.TargetType != null");

            // Same UserType fallback as in CreatePermissionEvent.
            var contactType = source.UserType.GetValueOrDefault();

            return new PermissionDeletedEvent(
                path: new ServerPath(source.Path),
                revision: source.Revision,
                targetType: source.TargetType.Value.ToEntity(),
                identity: source.GranteeIdentity,
                isLinked: source.IsLinked.GetValueOrDefault(),
                granteeName: source.GranteeDisplayName,
                ownerName: source.OwnerDisplayName,
                date: source.Date,
                userIdentity: source.UserIdentity,
                userDisplayName: source.UserDisplayName,
                granteeType: contactType.ToEntity()
            );
        }

        private static PermissionExpiredEvent CreatePermissionExpiredEvent(EventDto source)
        {
            Guard.NotNull(source.TargetType, "source", "source.TargetType != null");

            var contactType = source.UserType.GetValueOrDefault();

            // Reads the same fields as the deleted case and builds a PermissionExpiredEvent
            // instead, for the Expired action.
            return new PermissionExpiredEvent(
                path: new ServerPath(source.Path),
                revision: source.Revision,
                targetType: source.TargetType.Value.ToEntity(),
                identity: source.GranteeIdentity,
                isLinked: source.IsLinked.GetValueOrDefault(),
                granteeName: source.GranteeDisplayName,
                ownerName: source.OwnerDisplayName,
                date: source.Date,
                userIdentity: source.UserIdentity,
                userDisplayName: source.UserDisplayName,
                granteeType: contactType.ToEntity()
            );
        }

        private static ServerFileSpaceEvent ConvertLinkEvent(EventDto source)
        {
            // Link events skip any action switch, so every action that ToEntity maps passes
            // through, and an unmapped value throws ArgumentOutOfRangeException from there. A
            // missing IsSyncedByDefault counts as true. A missing PermissionLevel stays null
            // instead of failing.
            return new LinkEvent(
                path: new ServerPath(source.Path),
                revision: source.Revision,
                action: source.Action.ToEntity(),
                targetPath: new ServerPath(source.TargetPath),
                isSyncedByDefault: source.IsSyncedByDefault.GetValueOrDefault(true),
                permissionLevel: source.PermissionLevel.HasValue ? source.PermissionLevel.Value.ToEntity() : new PermissionLevel?(),
                granteeName: source.GranteeDisplayName,
                ownerName: source.OwnerDisplayName,
                date: source.Date,
                userIdentity: source.UserIdentity,
                userDisplayName: source.UserDisplayName
            );
        }

        private static ServerFileSpaceEvent ConvertLockEvent(EventDto source)
        {
            // Locks only have Created and Deleted; any other action throws.
            switch (source.Action)
            {
                case EventActionDto.Created:
                    return CreateLockEvent(source);

                case EventActionDto.Deleted:
                    return CreateLockDeletedEvent(source);

                default:
                    throw new ArgumentException(string.Format("Invalid action: '{0}'.", source.Action));
            }
        }

        private static LockEvent CreateLockEvent(EventDto source)
        {
            var sourcePath = new ServerPath(source.Path);
            // The lock's date is the event date, and the event and its lock share one path object.
            return new LockEvent(
                path: sourcePath,
                revision: source.Revision,
                fileLock: new ServerFileLock(
                    path: sourcePath,
                    lockerIdentity: source.LockerIdentity,
                    lockerDisplayName: source.LockerDisplayName,
                    lockDate: source.Date
                ),
                date: source.Date,
                userIdentity: source.UserIdentity,
                userDisplayName: source.UserDisplayName
            );
        }

        private static LockDeletedEvent CreateLockDeletedEvent(EventDto source)
        {
            // A removed lock carries no locker details, only path, revision, date and acting user.
            return new LockDeletedEvent(
                path: new ServerPath(source.Path),
                revision: source.Revision,
                date: source.Date,
                userIdentity: source.UserIdentity,
                userDisplayName: source.UserDisplayName
            );
        }

        private static ServerFileSpaceEvent ConvertUnlockRequestEvent(EventDto source)
        {
            // Unlock requests have only Created and Deleted; any other action throws.
            switch (source.Action)
            {
                case EventActionDto.Created:
                    return CreateUnlockRequestEvent(source);

                case EventActionDto.Deleted:
                    return CreateUnlockRequestDeletedEvent(source);

                default:
                    throw new ArgumentException(string.Format("Invalid action: '{0}'.", source.Action));
            }
        }

        private static UnlockRequestEvent CreateUnlockRequestEvent(EventDto source)
        {
            var sourcePath = new ServerPath(source.Path);
            // The requester comes from its own DTO fields, separate from the user identity and
            // display name of whoever triggered the event.
            return new UnlockRequestEvent(
                path: sourcePath,
                revision: source.Revision,
                unlockRequest: new UnlockRequest(
                    path: sourcePath,
                    requesterIdentity: source.RequesterIdentity,
                    requesterDisplayName: source.RequesterDisplayName
                ),
                date: source.Date,
                userIdentity: source.UserIdentity,
                userDisplayName: source.UserDisplayName,
                ownerDisplayName: source.OwnerDisplayName
            );
        }

        private static UnlockRequestDeletedEvent CreateUnlockRequestDeletedEvent(EventDto source)
        {
            var sourcePath = new ServerPath(source.Path);
            // The UnlockRequest is built exactly as in CreateUnlockRequestEvent; only the event
            // class differs.
            return new UnlockRequestDeletedEvent(
                path: sourcePath,
                revision: source.Revision,
                unlockRequest: new UnlockRequest(
                    path: sourcePath,
                    requesterIdentity: source.RequesterIdentity,
                    requesterDisplayName: source.RequesterDisplayName
                ),
                date: source.Date,
                userIdentity: source.UserIdentity,
                userDisplayName: source.UserDisplayName,
                ownerDisplayName: source.OwnerDisplayName
            );
        }

        private static ServerFileSpaceEvent ConvertCommentEvent(EventDto source)
        {
            // Comments have only Created and Deleted, with no Updated case, so an edit event
            // throws.
            switch (source.Action)
            {
                case EventActionDto.Created:
                    return CreateCommentEvent(source);

                case EventActionDto.Deleted:
                    return CreateCommentDeletedEvent(source);

                default:
                    throw new ArgumentException(string.Format("Invalid action: '{0}'.", source.Action));
            }
        }

        private static CommentEvent CreateCommentEvent(EventDto source)
        {
            // The comment's creation date is the event date, and a missing FileVersionNumber
            // becomes 0. The event itself carries no date or acting user, only the comment's
            // author.
            return new CommentEvent(
                path: new ServerPath(source.Path),
                revision: source.Revision,
                comment: new Comment(
                    id: source.CommentID,
                    text: source.CommentText,
                    authorIdentity: source.CommentAuthorIdentity,
                    authorDisplayName: source.CommentAuthorDisplayName,
                    creationDate: source.Date,
                    fileVersionNumber: source.FileVersionNumber.GetValueOrDefault(),
                    parentID: source.CommentParentID
                )
            );
        }

        private static CommentDeletedEvent CreateCommentDeletedEvent(EventDto source)
        {
            // Only the comment ID identifies what was removed; the text and author fields are not
            // read.
            return new CommentDeletedEvent(
                path: new ServerPath(source.Path),
                revision: source.Revision,
                commentID: source.CommentID
            );
        }
    }
}
