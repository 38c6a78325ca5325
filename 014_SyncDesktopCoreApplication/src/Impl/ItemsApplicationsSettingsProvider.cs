/*
 * Exposes, as a TimeSpan, the application setting for how often the safe item count is checked.
 */
using System;
using Sync.Common.Contracts;
using Sync.Desktop.Core.Items;

namespace Sync.Desktop.Core.Application.Impl
{
    public class ItemsApplicationsSettingsProvider : IItemsApplicationSettingsProvider
    {
        private readonly IApplicationSettingsManager applicationSettingsManager;

        public ItemsApplicationsSettingsProvider(IApplicationSettingsManager applicationSettingsManager)
        {
            Guard.NotNull(applicationSettingsManager, "applicationSettingsManager");

            this.applicationSettingsManager = applicationSettingsManager;
        }

        public TimeSpan MaxSafeItemsCountCheckInterval
        {
            get
            {
                // The setting is read on every access and taken as milliseconds, so a stored 60000
                // gives one minute.
                return TimeSpan.FromMilliseconds(this.applicationSettingsManager.GetSettings().MaxSafeItemsCountCheckInterval);
            }
        }
    }
}
