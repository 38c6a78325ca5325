/*
 * Reads per-client update records stored as JSON files in a configured folder, and reports whether
 * a fixed marker file sits in that same folder. GetClientsUpdateInfos makes sure the folder
 * exists, deserializes every *.json file, drops files that fail to load, converts the rest to
 * entities and keeps only records stamped within the last 30 days. Both public methods read the
 * folder path from the configuration on every call, so a configuration change takes effect on the
 * next call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using NLog;
using Sync.Desktop.Updater.Common.Dto;
using Sync.Desktop.Updater.Common.Entities;
using Sync.Desktop.Updater.Helpers.Setup;
using Sync.Desktop.Updater.Common;
using Sync.Common.Contracts;

namespace Sync.Desktop.Updater.Application.Core.Impl
{
  public class ClientUpdateInfoProvider : IClientUpdateInfoProvider
  {
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger ();

    /// <summary>
    /// Worked example: a record stamped 31 days ago gives a span over 30 days and is filtered out,
    /// while one stamped 29 days ago is kept.
    /// </summary>
    private static readonly TimeSpan ClientUpdateInfoStoringTimeout = TimeSpan.FromDays (30); // if the client does not touch its file for 30 days then it will be ignored

    private readonly IUpdaterConfigurationManager configurationManager;
    private readonly ISetupHelper setupHelper;

    public ClientUpdateInfoProvider (IUpdaterConfigurationManager configurationManager, ISetupHelper setupHelper)
    {
      Guard.NotNull (configurationManager, "configurationManager");
      Guard.NotNull (setupHelper, "setupHelper");

      this.configurationManager = configurationManager;
      this.setupHelper = setupHelper;
    }

    public List<ClientUpdateInfo> GetClientsUpdateInfos ()
    {
      setupHelper.EnsureClientUpdateInfoFolderExists ();
      // The age is measured from DateTime.UtcNow, and a timestamp in the future gives a negative
      // span, which is below the limit, so that record is kept.
      var result = Directory.GetFiles (configurationManager.Configuration.ClientUpdateInfoStorage, "*.json")
                            .Select (path => GetUpdateInfoFileContent (path))
                            .Where (content => content != null)
                            .Select (x => x.ToEntity())
                            .Where (info => DateTime.UtcNow - info.TimeStamp < ClientUpdateInfoStoringTimeout)
                            .ToList ();
      return result;
    }

    public bool GetEnforceEap ()
    {
      setupHelper.EnsureClientUpdateInfoFolderExists ();
      // The file's content is never read; only its presence counts.
      return File.Exists (Path.Combine (configurationManager.Configuration.ClientUpdateInfoStorage, "eap_enabled.txt"));
    }

    /// <summary>
    /// Returns null on any exception so that one bad file cannot abort the whole listing; an empty
    /// file that deserializes to null also ends here, because the logging call then dereferences
    /// null.
    /// </summary>
    private static ClientUpdateInfoDto GetUpdateInfoFileContent (string path)
    {
      try
      {
        using (var sr = new StreamReader (path))
        {
          var updateInfoDto = new JsonSerializer().Deserialize<ClientUpdateInfoDto> (new JsonTextReader (sr));
          Logger.Info ("Client update info is loaded. ClientID: {0}, TimeStamp: {1}. UpdateServiceUrl: {2}, OrganizatioID: {3}, UserIdentity: {4}", 
            updateInfoDto.ClientID, updateInfoDto.TimeStamp, updateInfoDto.UpdateServiceUrl, updateInfoDto.OrganizationID, updateInfoDto.UserIdentity);            
          return updateInfoDto;
        }
      }
      catch (Exception ex)
      {
        Logger.Warn (ex, "Failed to load corrupted file {0}", path);
        return null;
      }
    }
  }
}
