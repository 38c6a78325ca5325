/*
 * Tells the request trace file manager where to write traces: the application's log folder path.
 */
using Sync.Common.Contracts;
using Sync.Server.WebServices.StorageService.Client.Common.Impl;

namespace Sync.Desktop.Core.Application.Impl
{
    public class RequestTraceFileManagerSettingsProvider : IRequestTraceFileManagerSettingsProvider
    {
        private readonly IApplicationSettingsManager applicationSettingsManager;

        public RequestTraceFileManagerSettingsProvider(IApplicationSettingsManager applicationSettingsManager)
        {
            Guard.NotNull(applicationSettingsManager, "applicationSettingsManager");
            this.applicationSettingsManager = applicationSettingsManager;
        }

        public string GetRequestTracePath()
        {
            // The settings are read on each call, so the current log folder is returned.
            return this.applicationSettingsManager.GetSettings().LogFolderPath;
        }
    }
}
