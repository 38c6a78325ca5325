/*
 * Invitation to a shared folder, with the type InvitationToSharedFolder, which NotificationMap
 * sorts ahead of every other type with the same readiness. It carries the offered permission level
 * but no local path.
 */
using System;

using Sync.Common.Entities.FileSystem;
using Sync.Common.Entities.Identities;
using Sync.Common.Entities.Permissions;
using Sync.Desktop.Core.Contacts;
using Sync.Desktop.Core.Notification.Dto;

namespace Sync.Desktop.Core.Notification.NotificationEvents
{
    public class ShareInvitationNotification : RevisionedItemNotification
    {
        public ShareInvitationNotification(Guid id, DateTime dateTime, GuidIdentity userIdentity, PermissionLevel permissionLevel,
            ServerPath serverPath, long revision, NotificationEventState notificationEventState = NotificationEventState.Pending)
            : base(NotificationEventType.InvitationToSharedFolder, id, notificationEventState, dateTime, userIdentity, serverPath, revision)
        {
            PermissionLevel = permissionLevel;
        }

        public PermissionLevel PermissionLevel { get; set; }

        /// <summary>
        /// The DTO carries the permission level, the server path and the inviting user's display
        /// name, which is resolved by identity.
        /// </summary>
        public override NotificationDto ConvertToDto(IOrganizationManager organizationManager)
        {
            return new ShareInvitationNotificationDto(Id, DateTime, PermissionLevel, ServerPath, organizationManager.GetUserDisplayNameById(UserIdentity));
        }
    }
}
