/*
 * Returns the current ApplicationSettings; IDesktopApplicationService exposes the same type as a
 * property.
 */
using Sync.Common.Entities;

namespace Sync.Desktop.Core.Application
{
    public interface IApplicationSettingsManager
    {
        ApplicationSettings GetSettings();
    }
}
