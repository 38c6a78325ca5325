/*
 * Exposes a single read-only TimeSpan setting, MaxSafeItemsCountCheckInterval.
 */
using System;

namespace Sync.Desktop.Core.Items
{
    public interface IItemsApplicationSettingsProvider
    {
        TimeSpan MaxSafeItemsCountCheckInterval { get; }
    }
}
