/*
 * Exposes the notification bubble appearance interval from the application settings.
 */
using System;
using Sync.Common.Contracts;
using Sync.Desktop.Core.Notification;

namespace Sync.Desktop.Core.Application.Impl
{
    public class NotificationSettingsProvider : INotificationSettingsProvider
    {
        private readonly ApplicationSettings settings;

        public NotificationSettingsProvider(IApplicationSettingsManager settingsManager)
        {
            Guard.NotNull(settingsManager, "settingsManager");
            // The settings object is fetched once here and kept, rather than requested from the
            // manager on each read.
            this.settings = settingsManager.GetSettings();
        }

        public TimeSpan? NotificationBubbleAppearanceInterval
        {
            get { return this.settings.NotificationBubbleAppearanceInterval; }
        }
    }
}
