using NLog;
using Sync.Common.Contracts;
using Sync.Desktop.Core.Common.Repository;
using Sync.Desktop.Core.Common.Repository.Impl;
using Sync.Desktop.Core.Diagnostics.SelfDiagnostic;

namespace Sync.Desktop.Core.Application.SelfDiagnostic
{
  /// <summary>
  /// Diagnostic handler that checks a specified database. Drops database if check fails.
  /// </summary>
  public sealed class DbCorruptedDiagnosticHandler : ISelfDiagnosticHandler
  {
    private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();

    public DbCorruptedDiagnosticHandler(string dataFolderPath, string dbName)
    {
      Guard.NotNullOrEmpty(dataFolderPath, "dataFolderPath");
      Guard.NotNullOrEmpty(dbName, "dbName");

      DataFolderPath = dataFolderPath;
      DbName = dbName;
    }

    public string DataFolderPath { get; }

    public string DbName { get; }

    /// <summary>
    /// Run database corruption diagnostics. Drop database if it is corrupted and auto recovery is enabled.
    /// </summary>
    /// <returns>Scan result telling whether corruption was detected and whether the database was dropped.</returns>
    public SelfDiagnosticScanIssueResult Run(bool enableAutoRecovery)
    {
      if (IsDatabaseCorrupted())
      {
        Logger.Info("Corrupted database '{0}' has been detected", DbName);

        if (enableAutoRecovery)
        {
          DropDatabase();
          return new SelfDiagnosticScanIssueResult(isIssueDetected: true, isIssueResolved: true);
        }

        return new SelfDiagnosticScanIssueResult(isIssueDetected: true, isIssueResolved: false);
      }

      return new SelfDiagnosticScanIssueResult(isIssueDetected: false, isIssueResolved: false);
    }

    private void DropDatabase()
    {
      var dbManagementService = new DbManagementService(DataFolderPath);
      dbManagementService.DropDatabase(DbName);

      Logger.Info("Database has been deleted: '{0}'", DbName);
    }

    private bool IsDatabaseCorrupted()
    {
      var dbManagementService = new DbManagementService(DataFolderPath);

      try
      {
        var quickIntegrityCheckFailed = dbManagementService.QuickIntegrityCheck(DbName);

        return quickIntegrityCheckFailed;
      }
      catch (DbCorruptedException)
      {
        /* Means db is corrupted */

        return true;
      }
    }
  }
}
