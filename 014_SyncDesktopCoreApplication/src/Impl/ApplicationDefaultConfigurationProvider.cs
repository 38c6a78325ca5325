/*
 * Supplies the default configuration by reading the current application settings on each call and
 * copying four of them into a new DefaultConfiguration: application folder, sync folder, and the
 * notification and product tip switches. Nothing is cached, so a settings change shows up on the
 * next call.
 */
using Sync.Common.Contracts;
using Sync.Desktop.Core.Configuration.Impl;

namespace Sync.Desktop.Core.Application.Impl
{
  public sealed class ApplicationDefaultConfigurationProvider : IDefaultConfigurationProvider
  {
    private readonly IApplicationSettingsManager applicationSettingsProvider;

    public ApplicationDefaultConfigurationProvider(IApplicationSettingsManager applicationSettingsProvider)
    {
      Guard.NotNull(applicationSettingsProvider, "applicationSettingsProvider");

      this.applicationSettingsProvider = applicationSettingsProvider;
    }

    public DefaultConfiguration GetConfiguration()
    {
      var applicationSettings = applicationSettingsProvider.GetSettings();

      return new DefaultConfiguration(applicationSettings.ApplicationFolderPath,
        applicationSettings.SyncFolderPath,
        applicationSettings.AreNotificationsEnabled,
        applicationSettings.AreProductTipsEnabled);
    }
  }
}
