/*
 * Resets the client by deleting everything under the per-user data folder named by the
 * configuration manager, except a file named Personalization.db, which is kept. The name match
 * ignores letter case. Subfolders are removed recursively, and files are deleted outright rather
 * than sent to the recycle bin. A missing folder is only logged. Any failure is logged with the
 * folder path and rethrown, so entries removed before it stay removed.
 */
using System;
using Sync.Common.Utils;
using Sync.Desktop.Core.Common.IO;
using Sync.Desktop.Core.Configuration;
using ILogger = NLog.ILogger;

namespace Sync.Desktop.Core.Application.Impl
{
  internal sealed class ApplicationResetClientCommand
  {
    private readonly IConfigurationManager configurationManager;
    private readonly IFileSystem fileSystem;
    private readonly ILogger logger;

    public ApplicationResetClientCommand(IConfigurationManager configurationManager, IFileSystem fileSystem, ILogger logger)
    {
      this.configurationManager = configurationManager;
      this.fileSystem = fileSystem;
      this.logger = logger;
    }

    private ILogger Logger { get { return logger; } }

    public void Execute()
    {
      var userDataFolder = configurationManager.AppDataUserDataFolderPath;

      Logger.Info(
        "Client reset will be performed. User's metadata will be deleted from '{0}'.",
        userDataFolder);

      try
      {
        if (fileSystem.FolderExists(userDataFolder))
        {
          foreach (var fileSystemEntryInfo in fileSystem.GetFolderEntires(userDataFolder))
          {
            // Each entry returned for the folder goes to either the folder branch or the file
            // branch, according to its runtime type.
            Switch.OnType(fileSystemEntryInfo)
              .Case<FolderInfo>(
                f =>
                {
                  fileSystem.DeleteFolder(fileSystemEntryInfo.Path, DeleteFolderOption.Recursive);
                  Logger.Debug("Folder '{0}' has been deleted.", fileSystemEntryInfo.Path);
                })
              .Case<FileInfo>(
                f =>
                {
                  var fileName = System.IO.Path.GetFileName(f.Path);
                  if ("Personalization.db".Equals(fileName, StringComparison.OrdinalIgnoreCase))
                  {
                    /* Preserve personalization db file since it contains authentication information */

                    Logger.Debug("File '{0}' has been skipped.", fileSystemEntryInfo.Path);
                    // Returning from the lambda skips only this entry, and the loop goes on to the
                    // next one.
                    return;
                  }

                  fileSystem.DeleteFile(fileSystemEntryInfo.Path, sendToRecycleBin: false);
                  Logger.Debug("File '{0}' has been deleted.", fileSystemEntryInfo.Path);
                });
          }

          Logger.Info("Client metadata reset.");
        }
        else
        {
          Logger.Info("Client metadata does not exist");
        }
      }
      catch (Exception exception)
      {
        Logger.Error(exception, "Cannot delete user's metadata from '{0}'.", userDataFolder);
        // Rethrowing keeps the original exception and stack trace, so the caller learns that the
        // reset did not finish.
        throw;
      }
    }
  }
}
