/*
 * Turns event DTOs into entity events. ToServerEvent dispatches an EventDto on its Type to one
 * private converter per kind. Each converter then switches on the Action to pick the concrete
 * event class and copies the DTO fields into it. ToServerEvents applies this to each item lazily,
 * wrapping failures and dropping nulls, while ToOrganizationEvent and ToPolicyEvent handle the
 * separate organization and policy DTOs. Actions usually pass through
 * ServerEventActionExtensions.ToEntity, which throws on any value it does not map, so an
 * unsupported action raises an exception unless the caller asks for suppression.
 */
namespace Sync.Server.WebServices.Common.Dto.Converters
{
    using System;
    using System.Collections.Generic;

    using Sync.Common.Dtos.Policies;
    using Sync.Common.Entities;
    using Sync.Common.Entities.Events;
    using Sync.Common.Entities.Events.ClientCommands;
    using Sync.Common.Entities.Events.FileSpace;
    using Sync.Common.Entities.Events.OrganizationEvents;
    using Sync.Common.Entities.Events.PolicyEvents;
    using Sync.Common.Entities.FileSystem;
    using Sync.Common.Entities.Identities;
    using Sync.Common.Entities.Organizations;
    using Sync.Common.Entities.Permissions;
    using Sync.Common.Utils.Extensions;

    /// <summary>
    /// The methods here are stateless: every method reads only its argument and keeps no fields, so
    /// calls need no particular order.
    /// </summary>
    public static class EventExtensions
    {
        /// <summary>
        /// Only the eight kinds listed map. Tag and Share, which ToServerEvent does handle, fall to
        /// the default branch and throw ArgumentOutOfRangeException, as does any undefined numeric
        /// value.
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
        /// Returns the entity event for the DTO's Type, or null when suppressException is true and
        /// conversion throws. Only the File converter is handed the flag, but the catch below gives
        /// the same null result for every other kind. An unknown Type throws ArgumentException,
        /// which is also swallowed under suppression.
        /// </summary>
        public static IServerEvent ToServerEvent(this EventDto source, bool suppressException = false)
        {
            try
            {
                switch (source.Type)
                {
                    case EventTypeDto.File:
                        return ConvertFileEvent(source, suppressException);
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
                    case EventTypeDto.Command:
                        return ConvertCommandEvent(source);
                    case EventTypeDto.Tag:
                        return ConvertTagEvent(source);
                    case EventTypeDto.Share:
                        return ConvertShareEvent(source);
                    default:
                        throw new ArgumentException("Invalid type.");
                }
            }
            catch (Exception)
            {
                // The bare throw keeps the original stack trace. With suppression on, control
                // falls through to the null return.
                if (!suppressException)
                {
                    throw;
                }
            }

            return null;
        }

        /// <summary>
        /// This is a lazy iterator, so nothing is converted until enumeration, and an exception
        /// appears at the MoveNext that reaches the bad item rather than at the call. With
        /// suppressException false, the first failure ends enumeration. With it true, failures
        /// become nulls and are skipped, so the output can be shorter than the input, for example
        /// three DTOs with one bad file event yield two events.
        /// </summary>
        public static IEnumerable<IServerEvent> ToServerEvents(this IEnumerable<EventDto> events, bool suppressException = false)
        {
            foreach (var e in events)
            {
                IServerEvent serverEvent;
                try
                {
                    serverEvent = e.ToServerEvent(suppressException);
                }
                catch (Exception ex)
                {
                    // The wrapper keeps the original exception as InnerException and puts the
                    // DTO's ToString into the message.
                    throw new Exception($"Failed to parse server event: {e}", ex);
                }

                // A null arrives only from a suppressed failure, since every converter shown
                // otherwise returns a new object.
                if (serverEvent == null)
                {
                    continue;
                }

                yield return serverEvent;
            }
        }

        /// <summary>
        /// Converts an organization contact DTO. The action is converted first, so an action that
        /// ServerEventActionExtensions does not map, such as Expired, throws
        /// ArgumentOutOfRangeException before the contact type is checked.
        /// </summary>
        public static OrganizationEvent ToOrganizationEvent(this OrganizationEventDto source)
        {
            var action = source.Action.ToEntity();

            // Group-membership changes short-circuit the switch below: every action that survived
            // conversion, Moved or Restored included, yields a GroupMemberEvent carrying both the
            // group and member identities.
            if (source.Type == Contacts.ContactTypeDto.GroupMember)
            {
                return new GroupMemberEvent(source.GroupIdentity, source.Identity, action, source.Date, source.Revision);
            }

            // For other contact types, Created and Updated share one event. Deleted keeps only the
            // identity, and Restored and Moved throw.
            switch (action)
            {
                case ServerEventAction.Created:
                case ServerEventAction.Updated:
                    // The contact identity is passed as its GuidValue, and the contact type is
                    // mapped through its own ToEntity.
                    return new ContactAddedOrUpdatedEvent(
                        new ContactListItemInfo(
                            source.Identity.GuidValue, 
                            source.Type.ToEntity(),
                            source.Email, 
                            source.DisplayName, 
                            source.Department, 
                            source.JobTitle),
                        source.Action.ToEntity(),
                        source.Date,
                        source.Revision);
                case ServerEventAction.Deleted:
                    return new ContactDeletedEvent(
                        source.Identity,
                        action,
                        source.Date,
                        source.Revision);
                default:
                    throw new Exception("Invalid server action");
            }
        }

        /// <summary>
        /// A straight field copy. Both the action and the embedded policy go through their ToEntity
        /// mappings, so either can throw.
        /// </summary>
        public static PolicyEvent ToPolicyEvent(this PolicyEventDto source)
        {
            return new PolicyEvent(
                source.Action.ToEntity(),
                source.Date,
                source.Revision,
                source.Policy.ToEntity());
        }

        /// <summary>
        /// Share events read TargetPath rather than Path. Created and Updated both produce
        /// ShareCreatedUpdatedEvent, while Deleted drops the permission level, the notification
        /// flag and the date. Any other action throws.
        /// </summary>
        private static IServerEvent ConvertShareEvent(EventDto source)
        {
            switch (source.Action)
            {
                case ServerEventActionDto.Created:
                case ServerEventActionDto.Updated:
                    return new ShareCreatedUpdatedEvent(
                        new ServerPath(source.TargetPath), 
                        source.PermissionLevel.Value, 
                        (GuidIdentity)source.Identity,
                        source.IsGranteeNotified,
                        source.UserIdentity, 
                        source.Date, 
                        source.Revision);
                case ServerEventActionDto.Deleted:
                    return new ShareDeletedEvent(
                        new ServerPath(source.TargetPath),
                        (GuidIdentity)source.Identity,
                        source.UserIdentity,
                        source.Revision);
                default:
                    throw new Exception($"Action {source.Action} not supported");
            }
        }

        /// <summary>
        /// Tags support only Created and Deleted, so an Updated tag action throws. Both events take
        /// identical fields and differ only in class.
        /// </summary>
        private static IServerEvent ConvertTagEvent(EventDto source)
        {
            var path = new ServerPath(source.Path);
            switch (source.Action)
            {
                case ServerEventActionDto.Created:
                    return new TagCreatedEvent(
                        path,
                        source.Revision,
                        source.Name,
                        source.Date,
                        source.UserIdentity,
                        source.UserDisplayName);
                case ServerEventActionDto.Deleted:
                    return new TagDeletedEvent(
                        path,
                        source.Revision,
                        source.Name,
                        source.Date,
                        source.UserIdentity,
                        source.UserDisplayName);
                default:
                    throw new Exception($"Action {source.Action} not supported");
            }
        }

        /// <summary>
        /// The try here repeats the caller's suppression for this one kind: when suppressException
        /// is true, a failure while building the event returns null. The ServerPath is built before
        /// the try, so an error there is caught only by ToServerEvent's handler, with the same
        /// outcome.
        /// </summary>
        private static ServerFileSpaceEvent ConvertFileEvent(EventDto source, bool suppressException)
        {
            var path = new ServerPath(source.Path);

            try
            {
                switch (source.Action)
                {
                    case ServerEventActionDto.Created:
                    case ServerEventActionDto.Updated:
                    case ServerEventActionDto.Restored:
                        // Created, Updated and Restored share FileEvent and keep their own action.
                        // The file info reads LastModifiedDate.Value and parses Hash with
                        // FileHash.CreateFromString, and any exception from either ends up in the
                        // catch below.
                        return new FileEvent(
                            path,
                            source.Revision,
                            source.Action.ToEntity(),
                            new ServerFileInfo(
                                path,
                                false,
                                source.LastModifiedDate.Value,
                                source.FileSize,
                                FileHash.CreateFromString(source.Hash),
                                source.VersionNumber),
                            source.Date,
                            source.UserIdentity,
                            source.UserDisplayName);
                    case ServerEventActionDto.Deleted:
                        return new FileDeletedEvent(
                            path,
                            source.Revision,
                            source.Date,
                            source.UserIdentity,
                            source.UserDisplayName);
                    // A move carries the new location in Path and the previous one in OldPath. The
                    // resulting MoveEvent holds no user identity or display name.
                    case ServerEventActionDto.Moved:
                        return new MoveEvent(FileSystemEntryType.File, path, new ServerPath(source.OldPath), source.Revision, source.Date);
                    default:
                        throw new ArgumentException("Invalid action.");
                }
            }
            catch (Exception)
            {
                if (!suppressException)
                {
                    throw;
                }
            }

            return null;
        }

        /// <summary>
        /// Unlike files, folder deletion has no separate class: Created, Deleted and Restored all
        /// become FolderEvent tagged with the action. Updated has no case and throws, and with no
        /// local catch, suppression for folders relies on ToServerEvent.
        /// </summary>
        private static ServerFileSpaceEvent ConvertFolderEvent(EventDto source)
        {
            var path = new ServerPath(source.Path);

            switch (source.Action)
            {
                case ServerEventActionDto.Created:
                case ServerEventActionDto.Deleted:
                case ServerEventActionDto.Restored:
                    return new FolderEvent(
                        path,
                        source.Revision,
                        source.Action.ToEntity(),
                        source.Date,
                        source.UserIdentity,
                        source.UserDisplayName);
                case ServerEventActionDto.Moved:
                    return new MoveEvent(FileSystemEntryType.Folder, path, new ServerPath(source.OldPath), source.Revision, source.Date);
                default:
                    throw new ArgumentException("Invalid action.");
            }
        }

        /// <summary>
        /// Permission events split three ways on the action. Created and Updated build a full
        /// Permission snapshot, several of whose arguments are fixed literals rather than DTO
        /// fields. Deleted and Expired carry only the target type, identity, link flag and names.
        /// Expired is matched on the DTO value and never passed to ToEntity, which has no mapping
        /// for it.
        /// </summary>
        private static ServerFileSpaceEvent ConvertPermissionEvent(EventDto source)
        {
            var path = new ServerPath(source.Path);
            switch (source.Action)
            {
                case ServerEventActionDto.Created:
                case ServerEventActionDto.Updated:
                    // A null or empty LinkPath becomes a null ServerPath rather than a path
                    // object. The user type and status each go through their own ToEntity.
                    return new PermissionEvent(
                        path,
                        source.Revision,
                        source.Action.ToEntity(),
                        new Permission(
                            path,
                            source.TargetType,
                            source.Identity,
                            source.PermissionLevel.Value,
                            source.IsLinked,
                            true,
                            null,
                            source.OwnerDisplayName,
                            null,
                            null,
                            null,
                            null,
                            false,
                            source.UserType.ToEntity(),
                            source.UserStatus.ToEntity(),
                            source.IsInheritedFromGroup),
                        source.IdentityDisplayName,
                        source.OwnerDisplayName,
                        source.Date,
                        source.UserIdentity,
                        source.UserDisplayName,
                        string.IsNullOrEmpty(source.LinkPath) ? null : new ServerPath(source.LinkPath));
                case ServerEventActionDto.Deleted:
                    return new PermissionDeletedEvent(
                        path,
                        source.Revision,
                        source.TargetType,
                        source.Identity,
                        source.IsLinked,
                        source.IdentityDisplayName,
                        source.OwnerDisplayName,
                        source.Date,
                        source.UserIdentity,
                        source.UserDisplayName,
                        source.UserType.ToEntity());
                case ServerEventActionDto.Expired:
                    return new PermissionExpiredEvent(
                        path,
                        source.Revision,
                        source.TargetType,
                        source.Identity,
                        source.IsLinked,
                        source.IdentityDisplayName,
                        source.OwnerDisplayName,
                        source.Date,
                        source.UserIdentity,
                        source.UserDisplayName,
                        source.UserType.ToEntity());
                default:
                    throw new ArgumentException("Invalid action.");
            }
        }

        /// <summary>
        /// The action is checked up front, so Restored and Expired throw ArgumentException before
        /// any path is parsed.
        /// </summary>
        private static ServerFileSpaceEvent ConvertLinkEvent(EventDto source)
        {
            if (!source.Action.IsOneOf(
                ServerEventActionDto.Created, ServerEventActionDto.Deleted, ServerEventActionDto.Moved, ServerEventActionDto.Updated))
            {
                throw new ArgumentException("Invalid action.");
            }

            // A moved link is reported as a folder move, using the same Path and OldPath
            // convention as files and folders.
            if (source.Action == ServerEventActionDto.Moved)
            {
                return new MoveEvent(
                    FileSystemEntryType.Folder,
                    new ServerPath(source.Path),
                    new ServerPath(source.OldPath),
                    source.Revision,
                    source.Date);
            }

            // The sync flag is false only when IsSyncedByDefault equals false, and true for any
            // other value. PermissionLevel is passed on unchanged, unlike the share and permission
            // converters, which read its Value.
            return new LinkEvent(
                new ServerPath(source.Path),
                source.Revision,
                source.Action.ToEntity(),
                new ServerPath(source.TargetPath),
                !source.IsSyncedByDefault.Equals(false),
                source.PermissionLevel,
                source.IdentityDisplayName,
                source.OwnerDisplayName,
                source.Date,
                source.UserIdentity,
                source.UserDisplayName);
        }

        /// <summary>
        /// Only Created and Deleted are supported. On creation, the lock's own timestamp is the
        /// event Date, and the locker identity and name come from the dedicated Locker fields,
        /// separate from UserIdentity.
        /// </summary>
        private static ServerFileSpaceEvent ConvertLockEvent(EventDto source)
        {
            var path = new ServerPath(source.Path);
            switch (source.Action)
            {
                case ServerEventActionDto.Created:
                    return new LockEvent(
                        path, 
                        source.Revision, 
                        new ServerFileLock(path, source.LockerIdentity, source.LockerDisplayName, source.Date),
                        source.Date,
                        source.UserIdentity,
                        source.UserDisplayName);
                case ServerEventActionDto.Deleted:
                    return new LockDeletedEvent(
                        path,
                        source.Revision,
                        source.Date,
                        source.UserIdentity,
                        source.UserDisplayName);
                default:
                    throw new ArgumentException("Invalid action.");
            }
        }

        /// <summary>
        /// Creation and deletion both carry a full UnlockRequest built from the same requester
        /// fields, so a deleted request still names the requester. The two differ only in event
        /// class.
        /// </summary>
        private static ServerFileSpaceEvent ConvertUnlockRequestEvent(EventDto source)
        {
            var path = new ServerPath(source.Path);
            switch (source.Action)
            {
                case ServerEventActionDto.Created:
                    return new UnlockRequestEvent(
                        path,
                        source.Revision,
                        new UnlockRequest(
                            path,
                            source.RequesterIdentity,
                            source.RequesterDisplayName),
                        source.Date,
                        source.UserIdentity,
                        source.UserDisplayName,
                        source.OwnerDisplayName);
                case ServerEventActionDto.Deleted:
                    return new UnlockRequestDeletedEvent(
                        path,
                        source.Revision,
                        new UnlockRequest(
                            path,
                            source.RequesterIdentity,
                            source.RequesterDisplayName),
                        source.Date,
                        source.UserIdentity,
                        source.UserDisplayName,
                        source.OwnerDisplayName);
                default:
                    throw new ArgumentException("Invalid action.");
            }
        }

        /// <summary>
        /// Comment events carry no user identity or display name; authorship is stored inside the
        /// Comment, whose date is the event Date. A deletion is identified by CommentID alone.
        /// </summary>
        private static ServerFileSpaceEvent ConvertCommentEvent(EventDto source)
        {
            var path = new ServerPath(source.Path);
            switch (source.Action)
            {
                case ServerEventActionDto.Created:
                    return new CommentEvent(
                        path, 
                        source.Revision, 
                        new Comment(
                            source.CommentID,
                            source.CommentText,
                            source.CommentAuthorIdentity,
                            source.CommentAuthorDisplayName,
                            source.Date,
                            source.FileVersionNumber,
                            source.CommentParentID));
                case ServerEventActionDto.Deleted:
                    return new CommentDeletedEvent(
                        path, 
                        source.Revision, 
                        source.CommentID);
                default:
                    throw new ArgumentException("Invalid action.");
            }
        }

        /// <summary>
        /// Commands ignore the Action field and switch on CommandType. A null CommandType becomes
        /// the enum default before mapping, and the default branch returns UnknownClientCommand
        /// rather than throwing.
        /// </summary>
        private static IServerEvent ConvertCommandEvent(EventDto source)
        {
            switch (source.CommandType.GetValueOrDefault().ToEntity())
            {
                case CommandType.ResetClient:
                    return new ResetClientCommand();
                case CommandType.WipeClient:
                    return new WipeClientCommand();
                case CommandType.Reindex:
                    // Reindex targets UserIdentity when it is present. Otherwise the identity is
                    // taken from a ServerPath built from Path and cast to GuidIdentity.
                    if (source.UserIdentity != null)
                    {
                        return new ReindexClientCommand(source.UserIdentity);
                    }

                    return new ReindexClientCommand((GuidIdentity)new ServerPath(source.Path).Identity);
                case CommandType.CreateDiagnosticReport:
                    return new CreateDiagnosticReportCommand(source.Verbosity, source.Revision);
                // ReuploadFile reads TargetPath, not Path, and keeps the event Revision.
                case CommandType.ReuploadFile:
                    return new ReuploadFileCommand(new ServerPath(source.TargetPath), source.Revision);
                case CommandType.ReapplyAdminPolicy:
                    return new ReapplyAdminPolicyCommand(source.Revision);
                default:
                    return new UnknownClientCommand();
            }
        }
    }
}
