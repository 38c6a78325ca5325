/*
 * Turns each recent client update record into a manifest request, combining that client's identity
 * and service URL with machine-wide settings. The client type and the marker-file flag are
 * computed once per call and shared by every request. An empty list results when there are no
 * recent records, and the manifest download treats that as an error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sync.Common.ServiceClients.Update;
using Sync.Common.Contracts;

namespace Sync.Desktop.Updater.Application.Core.Impl
{
  public class UpdateManifestsRequestParamsProvider : IUpdateManifestsRequestParamsProvider
  {
    private readonly IClientUpdateInfoProvider clientUpdateInfoProvider;
    private readonly IUpdaterConfigurationManager updaterConfigurationManager;

    public UpdateManifestsRequestParamsProvider(IClientUpdateInfoProvider clientUpdateInfoProvider, IUpdaterConfigurationManager updaterConfigurationManager)
    {
      Guard.NotNull(clientUpdateInfoProvider, "clientUpdateInfoProvider");
      Guard.NotNull(updaterConfigurationManager, "updaterConfigurationManager");

      this.clientUpdateInfoProvider = clientUpdateInfoProvider;
      this.updaterConfigurationManager = updaterConfigurationManager;
    }

    /// <summary>
    /// The client type is resolved before the records are read, so an unsupported OSType throws
    /// even when there are no clients.
    /// </summary>
    public List<UpdateManifestsRequestParams> GetRequestsParams()
    {
      var clientType = GetClientType();
      var enforceEap = clientUpdateInfoProvider.GetEnforceEap();

      return clientUpdateInfoProvider
        .GetClientsUpdateInfos()
        .Select(c => GetRequest(c, clientType, enforceEap))
        .ToList();
    }

    private UpdateManifestsRequestParams GetRequest(Updater.Common.Entities.ClientUpdateInfo clientUpdateInfo, string clientType, bool enforceEap)
    {
      var conf = updaterConfigurationManager.Configuration;

      // The OS version comes from the running system, so every request built on this machine
      // carries the same value.
      var request = new UpdateManifestsRequestParams(conf.OSType, Environment.OSVersion.Version.ToString(),
        conf.CustomizationID, clientType, enforceEap, clientUpdateInfo.OrganizationID, clientUpdateInfo.ClientID,
        clientUpdateInfo.UserIdentity, clientUpdateInfo.UpdateServiceUrl);
      return request;
    }

    private string GetClientType()
    {
      var conf = updaterConfigurationManager.Configuration;
      // The comparison ignores case. "windows" yields the file-server or the regular app type
      // depending on ApplicationType, "macosx" yields the Mac type, and any other value reaches
      // the throw below.
      if (string.Equals (conf.OSType, "windows", StringComparison.InvariantCultureIgnoreCase))
      {
        return conf.ApplicationType == Entities.ApplicationType.FileServer ? "Sync-FileServerWindowsApp" : "Sync-WindowsApp";
      }
      else if (string.Equals (conf.OSType, "macosx", StringComparison.InvariantCultureIgnoreCase))
      {
        return "Sync-MacApp";
      }
      throw new System.Exception ("Unknown client type");                                                                                                                         
    }
  }
}
