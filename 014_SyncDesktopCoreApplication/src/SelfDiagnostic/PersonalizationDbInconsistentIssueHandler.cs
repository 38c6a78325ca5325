/*
 * Checks the Personalization database's mapping settings against the configured sync folder and
 * can repair them. Failing to create or start the repository counts as an issue and, with auto
 * recovery on, drops the whole database. Once the repository has started, the handler counts the
 * mappings whose server path is a sync folder. More than one such mapping leads to deleting every
 * mapping, not only the sync folder ones. Exactly one whose local path differs from the
 * configuration rewrites the configured sync folder. The repository is stopped in a finally block
 * after a successful start.
 */
using System;
using System.Linq;
using NLog;
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Desktop.Core.Common.Repository.Impl;
using Sync.Desktop.Core.Configuration;
using Sync.Desktop.Core.Diagnostics.SelfDiagnostic;
using Sync.Desktop.Core.Items.Personalization;
using Sync.Desktop.Core.Items.Personalization.Impl;

namespace Sync.Desktop.Core.Application.SelfDiagnostic
{
  public sealed class PersonalizationDbInconsistentIssueHandler : ISelfDiagnosticHandler
  {
    private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();

    private static readonly string PersonalizationDbName = "Personalization";

    private readonly IConfigurationManager configurationManager;

    public PersonalizationDbInconsistentIssueHandler(IConfigurationManager configurationManager)
    {
      Guard.NotNull(configurationManager, "configurationManager");

      this.configurationManager = configurationManager;
    }

    public SelfDiagnosticScanIssueResult Run(bool enableAutoRecovery)
    {
      var dbConnectionFactory = new DbConnectionFactory();

      PersonalizationRepository personalizationRepository;
      try
      {
        // The repository gets its database settings through a provider built over the same
        // configuration manager that is used later for the drop.
        personalizationRepository = new PersonalizationRepository(dbConnectionFactory, new PersonalizationDbConfigurationProvider(configurationManager));
      }
      catch (Exception exception)
      {
        Logger.Error(exception, "Cannot create PersonalizationRepository");

        if (enableAutoRecovery)
        {
          DropPersonalizationDatabase();
          return new SelfDiagnosticScanIssueResult(true, true);
        }

        return new SelfDiagnosticScanIssueResult(true, false);
      }
      try
      {
        personalizationRepository.Start();
      }
      catch (Exception exception)
      {
        Logger.Error(exception, "Cannot start PersonalizationRepository");

        if (enableAutoRecovery)
        {
          DropPersonalizationDatabase();
          return new SelfDiagnosticScanIssueResult(true, true);
        }

        return new SelfDiagnosticScanIssueResult(true, false);
      }
      try
      {
        var isIssueDetected = false;
        var isIssueResolved = false;

        // ToList reads the mappings once, so the filtering and the deletion loop below both work
        // on this snapshot.
        var allMappings = personalizationRepository.GetMappingSettings().ToList();
        if (allMappings.Count > 0)
        {
          // Each mapping's raw server path is parsed into a ServerPath so that IsSyncFolder can be
          // tested.
          var syncFolders = allMappings.Where(mapping => new ServerPath(mapping.ServerPath).IsSyncFolder).ToList();
          if (syncFolders.Count > 1)
          {
            Logger.Warn("SyncFolder mappings inconsistent: More than 1 sync folder mapping detected");
            isIssueDetected = true;

            if (enableAutoRecovery)
            {
              /* Delete mappings */

              foreach (var mappingSettingDto in allMappings)
              {
                // The whole snapshot is deleted. For example, five mappings with two sync folders
                // among them leave none. The second argument is passed as null.
                personalizationRepository.DeleteMappingSetting(mappingSettingDto, null);
              }

              Logger.Info("Personalization inconsistent fix applied: All existing mappings have been deleted");
              isIssueResolved = true;
            }
          }
          else if (syncFolders.Count == 1)
          {
            var syncFolder = syncFolders.Single();
            var syncFolderPath = syncFolder.LocalPath;

            // When no mapping is a sync folder, none of these branches runs and the result reports
            // no issue.
            if (configurationManager.SyncFolderPath != syncFolderPath)
            {
              Logger.Warn("Configuration SyncFolder is inconsistent with Items SyncFolder");

              isIssueDetected = true;
              if (enableAutoRecovery)
              {
                // The mapping's local path becomes the configured sync folder, so the
                // configuration follows the database.
                configurationManager.SetSyncFolderPath(syncFolderPath);
                Logger.Info("SyncFolder path has been reset to {0}", syncFolderPath);
                isIssueResolved = true;
              }
            }
          }
        }

        return new SelfDiagnosticScanIssueResult(isIssueDetected, isIssueResolved);
      }
      finally
      {
        // Stop runs on every exit from the block after Start succeeded, including exceptions from
        // the queries or deletions.
        personalizationRepository.Stop();
      }
    }

    private void DropPersonalizationDatabase()
    {
      var dbManagementService = new DbManagementService(configurationManager.AppDataUserDataFolderPath);
      dbManagementService.DropDatabase(PersonalizationDbName);

      Logger.Info("Database '{0}' has been deleted", PersonalizationDbName);
    }
  }
}
