/*
 * Supplies the interval for notification bubbles, which may be null.
 */
using System;

namespace Sync.Desktop.Core.Notification
{
    public interface INotificationSettingsProvider
    {
        TimeSpan? NotificationBubbleAppearanceInterval { get; }
    }
}
