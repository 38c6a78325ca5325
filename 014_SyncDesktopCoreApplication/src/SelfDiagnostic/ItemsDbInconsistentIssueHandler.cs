/*
 * Checks the Items database for inconsistent sync folder data and can repair it. Run first builds
 * and then starts an ItemRepository. If either step throws, the database is treated as broken and,
 * with auto recovery on, dropped. Otherwise it looks at the shallow items for sync folders. More
 * than one sync folder means the database is dropped. Exactly one sync folder whose local path
 * differs from the configured sync folder means the configuration is rewritten to match the
 * database.
 */
using System;
using System.Linq;
using NLog;
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Desktop.Core.Common.Repository;
using Sync.Desktop.Core.Common.Repository.Impl;
using Sync.Desktop.Core.Configuration;
using Sync.Desktop.Core.Configuration.Impl;
using Sync.Desktop.Core.Diagnostics.SelfDiagnostic;
using Sync.Desktop.Core.Items.Impl.Services.Repository;

namespace Sync.Desktop.Core.Application.SelfDiagnostic
{
  public sealed class ItemsDbInconsistentIssueHandler : ISelfDiagnosticHandler
  {
    private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();

    private static readonly string ItemsDbName = "Items";

    private readonly IConfigurationManager configurationManager;

    public ItemsDbInconsistentIssueHandler(IConfigurationManager configurationManager)
    {
      Guard.NotNull(configurationManager, "configurationManager");

      this.configurationManager = configurationManager;
    }

    public SelfDiagnosticScanIssueResult Run(bool enableAutoRecovery)
    {
      var dbConnectionFactory = new DbConnectionFactory();
      ItemRepository itemRepository;
      try
      {
        itemRepository = new ItemRepository(dbConnectionFactory, configurationManager);  
      }
      catch (Exception exception)
      {
        Logger.Error(exception, "Cannot create ItemRepository");

        if (enableAutoRecovery)
        {
          DropItemsDatabase();
          // Both flags are true because dropping the database counts as resolving the issue.
          return new SelfDiagnosticScanIssueResult(true, true);
        }

        return new SelfDiagnosticScanIssueResult(true, false);
      }  
      try
      {
        itemRepository.Start();  
      }
      catch (Exception exception)
      {
        Logger.Error(exception, "Cannot start ItemRepository");

        if (enableAutoRecovery)
        {
          DropItemsDatabase();
          return new SelfDiagnosticScanIssueResult(true, true);
        }

        return new SelfDiagnosticScanIssueResult(true, false);
      }
      try
      {
        var isIssueDetected = false;
        var isIssueResolved = false;

        // TakeWhile stops at the first item whose server path has more than three segments. With
        // items ordered by level, this keeps only the top levels, so deeper items are never loaded
        // into the list.
        var itemsOrderedByLevel = itemRepository.GetItemsOrderedByLevel().TakeWhile(i => i.PathMapping.ServerPath.SegmentCount <= 3).ToList();
        if (itemsOrderedByLevel.Count > 0)
        {
          // TopLevelFolderName is nullable, so its presence is checked before it is compared with
          // SYNC. Only items under that top-level folder count as sync folders.
          var syncFolders = itemsOrderedByLevel.Where(item => item.PathMapping.ServerPath.TopLevelFolderName.HasValue && item.PathMapping.ServerPath.TopLevelFolderName == TopLevelFoldersName.SYNC).ToList();
          if (syncFolders.Count > 0)
          {
            if (syncFolders.Count > 1)
            {
              isIssueDetected = true;

              Logger.Warn("Items.db inconsistent: more than 1 sync folder has been detected");

              if (enableAutoRecovery)
              {
                /* Drop invalid items database */

                DropItemsDatabase();
                isIssueResolved = true;
              }
            }
            else
            {
              var syncFolderPath = syncFolders.Single().PathMapping.LocalPath;
              // A null configured path is turned into null rather than passed to LocalPath.Create.
              // The comparison is then made between LocalPath values, so a null configuration
              // against a non-null item path counts as inconsistent.
              if ((configurationManager.SyncFolderPath != null ? Sync.Common.Entities.FileSystem.LocalPath.Create(configurationManager.SyncFolderPath) : null) != syncFolderPath)
              {
                isIssueDetected = true;

                Logger.Warn("Configuration SyncFolder is inconsistent with Items SyncFolder");
                if (enableAutoRecovery)
                {
                  // The database's path wins: the configuration is changed to match the item, not
                  // the other way round.
                  configurationManager.SetSyncFolderPath((string)syncFolderPath);
                  Logger.Info("SyncFolder path was reset to {0}", syncFolderPath);
                  isIssueResolved = true;
                }
              }
            }
          }
        }

        return new SelfDiagnosticScanIssueResult(isIssueDetected, isIssueResolved);
      }
      finally
      {
        // Stop runs on every exit from the block once Start has succeeded, including the return
        // and any exception from the queries or repairs.
        itemRepository.Stop();  
      }
    }

    /// <summary>
    /// Deletes the Items database from the per-user data folder named by the configuration manager.
    /// </summary>
    private void DropItemsDatabase()
    {
      var dbManagementService = new DbManagementService(configurationManager.AppDataUserDataFolderPath);
      dbManagementService.DropDatabase(ItemsDbName);

      Logger.Info("Database '{0}' has been deleted", ItemsDbName);
    }
  }
}
