/*
 * Declares a provider of the client update info records and of a boolean read through
 * GetEnforceEap.
 */
using System.Collections.Generic;
using Sync.Desktop.Updater.Common.Entities;

namespace Sync.Desktop.Updater.Application.Core
{
    public interface IClientUpdateInfoProvider
    {
        List<ClientUpdateInfo> GetClientsUpdateInfos();
        bool GetEnforceEap();
    }
}
