/*
 * Receives ClientUpdateInfo in one call and, in another, an update service URL passed as a plain
 * string rather than a Uri.
 */
using Sync.Desktop.Updater.Common.Entities;

namespace Sync.Desktop.Core.Application
{
    public interface IClientUpdateInfoReporter
    {
        void SetClientUpdateInfo(ClientUpdateInfo clientUpdateInfo);

        void SetUpdateServiceUrlAndReportInfo(string updateServiceUrl);
    }
}
