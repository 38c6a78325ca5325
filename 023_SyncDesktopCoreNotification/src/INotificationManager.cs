/*
 * Contract for the notification manager: it hands out pending notifications as DTOs and takes an
 * accept-or-ignore decision for a share invitation by id. It raises events when a notification is
 * needed, when the list changes and when an invitation action fails.
 */
using System;
using Sync.Common.Entities.FileSystem;
using Sync.Desktop.Core.Notification.Dto;
using Sync.Desktop.Core.Notification.EventArgs;
using Sync.Desktop.Core.Notification.Impl;

namespace Sync.Desktop.Core.Notification
{
    public interface INotificationManager
    {    
        event EventHandler<NotificationEventArgs> EventNotificationNeeded; 

        event EventHandler<NotificationListChangedEventArgs> NotificationListChanged;

        event EventHandler<ShareInvitationProcessRequestFailedEventArgs> ShareInvitationProcessRequestFailed;
        
        void ProcessSharingInvitationAction(Guid invitationId, ShareInvitationProcessAction action);

        NotificationDto[] GetNotificationEvents();

        /// <summary>
        /// Takes the id of a notification event that has been handled.
        /// </summary>
        void NotificationProcessed(Guid notificationEventId);
    }
}
