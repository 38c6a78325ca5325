/*
 * Decides whether a newer product build is offered and, if it is, fetches and checks its installer
 * before handing the install to a separate updater process. Manifests are requested from each
 * update service named by the active clients, each one is checked against the configured
 * application type, customization and OS, and the one with the lowest latest version is used. The
 * installer is cached in a Downloads folder under the updates path; the cached file is reused only
 * when its size and SHA-256 match the manifest, and otherwise the folder is emptied and the file
 * is downloaded again. The state manager is told when a check completed and when an install is
 * attempted, and it can veto the attempt.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Security.Cryptography;
using NLog;
using Sync.Common.ServiceClients.Common;
using Sync.Common.ServiceClients.Update;
using Sync.Common.ServiceClients.Update.Impl;
using Sync.Desktop.Updater.Common;
using Sync.Desktop.Updater.Common.Commands.SystemLevel;
using Sync.Desktop.Updater.Common.Entities;
using Sync.Desktop.Updater.Entities;
using Sync.Desktop.Updater.Helpers.Setup;
using Sync.Common.Utils.Extensions;
using Sync.Common.Contracts;

namespace Sync.Desktop.Updater.Application.Core.Impl
{
  public class UpdateManager : IUpdateManager
  {
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
    /// <summary>
    /// Applies only to the installer download; manifest requests use a separate 30-second timeout.
    /// </summary>
    private static readonly TimeSpan InstallerDownloadTimeout = TimeSpan.FromMinutes(10);

    private readonly IUpdaterConfigurationManager configurationManager;
    private readonly IApplicationInfoProvider applicationInfoProvider;
    private readonly IUpdaterDeployer updaterDeployer;
    private readonly ISetupHelper setupHelper;
    private readonly ISetupRunner setupRunner;
    private readonly IUpdaterStateManager updaterStateManager;
    private readonly IUpdateManifestsRequestParamsProvider updateManifestsRequestsParamsProvider;

    public UpdateManager(IUpdaterConfigurationManager configurationManager, IApplicationInfoProvider applicationInfoProvider, IUpdaterDeployer updaterDeployer, ISetupRunner setupRunner, IUpdaterStateManager updaterStateManager, IUpdateManifestsRequestParamsProvider updateManifestsRequestsParamsProvider, ISetupHelper setupHelper)
    {
      Guard.NotNull(configurationManager, "configurationManager");
      Guard.NotNull(applicationInfoProvider, "applicationInfoProvider");
      Guard.NotNull(updaterDeployer, "updaterDeployer");
      Guard.NotNull(setupRunner, "setupRunner");
      Guard.NotNull(updaterStateManager, "updaterStateManager");
      Guard.NotNull(updateManifestsRequestsParamsProvider, "updateManifestsRequestsParamsProvider");
      Guard.NotNull(setupHelper, "setupHelper");

      this.configurationManager = configurationManager;
      this.applicationInfoProvider = applicationInfoProvider;
      this.updaterDeployer = updaterDeployer;
      this.setupRunner = setupRunner;
      this.updaterStateManager = updaterStateManager;
      this.updateManifestsRequestsParamsProvider = updateManifestsRequestsParamsProvider;
      this.setupHelper = setupHelper;
    }

    /// <summary>
    /// Does the same manifest download and checks as CheckForNewVersionAndInstall but records
    /// nothing in the state manager; any failure propagates as an exception.
    /// </summary>
    public bool IsNewVersionAvailable()
    {
      var manifest = DownloadAndVerifyUpdateManifest();
      var result = UpdateVersionIsNewerThanInstalled(manifest);
      return result;
    }

    public void CheckForNewVersionAndInstall()
    {
      var manifest = DownloadAndVerifyUpdateManifest();
      // This runs only after every manifest was fetched and verified, because a failure there
      // throws before reaching this line.
      updaterStateManager.OnUpdateChecked();
      if (!UpdateVersionIsNewerThanInstalled(manifest))
      {
        Logger.Info("There is no new version to install.");
        return;
      }

      if (!updaterStateManager.CanAttemptUpdateInstallation())
      {
        Logger.Info("Installation cannot be attempted right now. Previous installation may still be in progress or failed recently.");
        return;
      }

      setupHelper.EnsureInstallerExtractionFolderExists();
      DownloadAndInstallUpdate(manifest);
    }

    /// <summary>
    /// The application type must match exactly, while the customization and OS strings are compared
    /// ordinally and ignoring case; the first mismatch throws InvalidOperationException.
    /// </summary>
    private static void VerifyUpdateManifest(UpdateManifest manifest, UpdaterConfiguraton configuraton)
    {
      if (manifest.ApplicationType != configuraton.ApplicationType)
      {
        throw new InvalidOperationException("Update manifest was created for different application type");
      }
      if (!manifest.CustomizationID.Equals(configuraton.CustomizationID, StringComparison.OrdinalIgnoreCase))
      {
        throw new InvalidOperationException("Update manifest was created for different application customization");
      }
      if (!manifest.OSType.Equals(configuraton.OSType, StringComparison.OrdinalIgnoreCase))
      {
        throw new InvalidOperationException("Update manifest was created for different operating system");
      }
    }

    private void DownloadAndInstallUpdate(UpdateManifest manifest)
    {
      // The cached file is checked first; only on a mismatch is it downloaded again and checked a
      // second time, and a second mismatch throws rather than running an unverified installer.
      if (!VerifyDownloadedUpdate (manifest.LatestProductUpdate))
      {
        EnsureCleanDownloadedUpdatesFolder ();
        DownloadUpdateFile (manifest.LatestProductUpdate);
        if (!VerifyDownloadedUpdate (manifest.LatestProductUpdate))
        {
          throw new ApplicationException ("Downloaded update does not match the manifest.");
        }
      }

      // The attempt is recorded before the updater is started, so the state manager knows of it
      // even if starting the updater then throws.
      updaterStateManager.OnInstallationAttempted();
      // The current process ID travels with the command so that the started updater can wait for
      // this process to exit before installing (InstallUpdate waits up to one minute).
      var installUpdateCommand = new InstallUpdateCommand
      {
        Installer = setupRunner.GetSetupProcessStartParameters(GetLocalUpdateFilePath(manifest.LatestProductUpdate), manifest.LatestProductUpdate),
        WaitForProcessToExit = Process.GetCurrentProcess ().Id
      };

      updaterDeployer.StartUpdaterFromTempFolder(installUpdateCommand);
      
    }

    /// <summary>
    /// GetFullPath turns a relative updates path into an absolute one, resolved against the current
    /// directory.
    /// </summary>
    private string GetDownloadedUpdatesFolderPath()
    {
      return Path.GetFullPath (Path.Combine (applicationInfoProvider.GetUpdatesFolderPath(), "Downloads"));
    }

    /// <summary>
    /// Deletes only the top-level files of the folder and leaves any subfolders in place; if the
    /// folder is missing, it is created instead.
    /// </summary>
    private void EnsureCleanDownloadedUpdatesFolder()
    {
      var folderPath = GetDownloadedUpdatesFolderPath ();
      if (Directory.Exists (folderPath))
      {
        Logger.Debug ("Cleaning up downloaded updates folder: '{0}'", folderPath);
        var existingFiles = Directory.GetFiles (folderPath);
        foreach (var file in existingFiles)
        {
          Logger.Debug ("Deleting file: '{0}'", file);
          File.Delete (file);
        }

      }
      else
      {
        Directory.CreateDirectory (folderPath);
      }
      Logger.Debug ("Cleanup complete");
    }

    /// <summary>
    /// Returns false when the file is missing, its byte length differs from the manifest size, or
    /// its SHA-256 differs. Reading Length does not move the stream, so the hash covers the whole
    /// file.
    /// </summary>
    private bool VerifyDownloadedUpdate (ProductUpdate productUpdate)
    {
      var filePath = GetLocalUpdateFilePath (productUpdate);
      Logger.Debug ("Checking update file '{0}'. Update: {1}", filePath, productUpdate);

      if (File.Exists(filePath) == false)
      {
        Logger.Debug ("Update file not found"); 
        return false;         
      }      
      using (var fileStream = new FileStream (filePath, FileMode.Open, FileAccess.Read))
      {
        var length = fileStream.Length;
        if (length != productUpdate.Size)
        {
          Logger.Debug ("File size does not match. Got '{0}'", length); 
          return false; // size does not match
        }

        string sha;
        using (var hasher = SHA256.Create())
        {
          // BitConverter yields pairs joined by dashes, such as "AB-CD-…"; removing the dashes
          // leaves 64 uppercase hex characters, and the case-insensitive comparison below also
          // accepts a lowercase manifest hash.
          sha = BitConverter.ToString (hasher.ComputeHash (fileStream)).Replace ("-", String.Empty);
        }

        if (sha.Equals (productUpdate.Sha256, StringComparison.OrdinalIgnoreCase) == false)
        {
          Logger.Debug ("File hash does not match. Got '{0}'", sha); 
          return false; // sha does not match
        }
      }
      return true;
    }

    /// <summary>
    /// Writes to a ".tmp" file and renames it only after the copy finishes, so the final name never
    /// refers to a half-written file.
    /// </summary>
    private void DownloadUpdateFile(ProductUpdate productUpdate)
    {
      Logger.Info("Downloading update: {0}", productUpdate);
      var filePath = GetLocalUpdateFilePath(productUpdate);
      var tmpFilePath = filePath + ".tmp";

      // File.Move throws if its destination exists, so any old file with the final name is removed
      // first.
      if (File.Exists(filePath))
      {
        File.Delete(filePath);
      }

      using (var stream = new FileStream (tmpFilePath, FileMode.Create, FileAccess.ReadWrite, FileShare.None))
      {
        // Pre-sizes the file to the expected length. If the download delivers fewer bytes, the
        // file keeps the preset length, so the size check alone would pass and the SHA-256 check
        // is what catches it.
        stream.SetLength (productUpdate.Size);
        // A fresh storage client is built for each download, with the 10-minute timeout and a user
        // agent of "Sync-Updater/" followed by the running version.
        using (var installerStream = new InstallersStorageClient (
          new InstallersStorageClientConfiguration(
            InstallerDownloadTimeout, "Sync-Updater/" + applicationInfoProvider.GetApplicationVersion(), null),
            new RequestLogger(Logger)).GetInstallerByProductUpdate(productUpdate).Await())
        {
          installerStream.CopyTo(stream);
        }
      }
      File.Move(tmpFilePath, filePath);
      Logger.Info("Update downloaded to '{0}'", filePath);
    }

    private string GetLocalUpdateFilePath(ProductUpdate productUpdate)
    {
      return Path.Combine(GetDownloadedUpdatesFolderPath(), productUpdate.FileName);
    }

    private bool UpdateVersionIsNewerThanInstalled(UpdateManifest updateManifest)
    {
      var installedVersion = applicationInfoProvider.GetApplicationVersion();
      // Parses the manifest's version string into a Version; for example, "3.2.0" is newer than an
      // installed 3.1.5. A string that is not a valid version makes the constructor throw.
      var result = new Version(updateManifest.LatestProductUpdate.Version) > installedVersion;
      return result;
    }

    /// <summary>
    /// Throws when there are no request parameters. Otherwise it fetches one manifest per request,
    /// one after another, and any fetch or verification failure aborts the whole call.
    /// </summary>
    private UpdateManifest DownloadAndVerifyUpdateManifest()
    {
      var conf = configurationManager.Configuration;

      var updateManifestsRequestParamList = updateManifestsRequestsParamsProvider.GetRequestsParams();
      if (updateManifestsRequestParamList.Count == 0)
        throw new InvalidOperationException("Cannot get update manifest as there are no active clients");

      var updateClients = new Dictionary<string, IUpdateServiceClient>();

      var manifests = new List<UpdateManifest>();
      foreach (var updateManifestsRequestParams in updateManifestsRequestParamList)
      {
        // Service clients are cached by exact URL string for the duration of this call, so several
        // clients that name the same service share one initialized client using the configured
        // accepted certificates.
        if (!updateClients.ContainsKey(updateManifestsRequestParams.UpdateServiceUrl))
        {
          updateClients.Add(updateManifestsRequestParams.UpdateServiceUrl, new UpdateServiceClient(new RequestLogger(Logger)));
          ((IServiceClientInitializer<UpdateServiceClientConfiguration>)updateClients[updateManifestsRequestParams.UpdateServiceUrl]).Initialize(
            new UpdateServiceClientConfiguration(
              new Uri(updateManifestsRequestParams.UpdateServiceUrl),
              TimeSpan.FromSeconds(30),
              "Sync-Updater/" + applicationInfoProvider.GetApplicationVersion(),
              configurationManager.Configuration.AcceptedCertificates,
              null));
        }

        manifests.Add(updateClients[updateManifestsRequestParams.UpdateServiceUrl].GetUpdateManifest(updateManifestsRequestParams).Await());
      }

      foreach (var manifest in manifests)
      {
        VerifyUpdateManifest (manifest, conf);
      }

      // Sorting ascending and taking the first picks the lowest version; for example, manifests
      // offering 2.1 and 2.3 yield the 2.1 manifest.
      return manifests.OrderBy (m => new Version (m.LatestProductUpdate.Version)).First();
    }
  }
}
