/*
 * Declares a provider that returns the list of parameter sets used to request update manifests.
 */
using System.Collections.Generic;
using Sync.Common.ServiceClients.Update;

namespace Sync.Desktop.Updater.Application.Core
{
    public interface IUpdateManifestsRequestParamsProvider
    {
        List<UpdateManifestsRequestParams> GetRequestsParams();
    }
}
