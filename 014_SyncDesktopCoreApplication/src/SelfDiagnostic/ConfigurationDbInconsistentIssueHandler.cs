/*
 * Detects a configuration database whose single stored row names a sync folder that fails startup
 * validation, and can drop that database to recover. Run calls Detect, which opens a
 * LocalConfigurationRepository on the data folder, reads its rows and stops the repository again.
 * Only when an issue is found and auto-recovery is on does Run delete the database through
 * DbManagementService. Failing to create or start the repository also counts as an issue.
 */
using System;
using System.Linq;
using Sync.Common.Contracts;
using Sync.Desktop.Core.Common.Cryptography;
using Sync.Desktop.Core.Common.MappingsValidation;
using Sync.Desktop.Core.Common.Repository.Impl;
using Sync.Desktop.Core.Common.Services;
using Sync.Desktop.Core.Common.Services.Impl;
using Sync.Desktop.Core.Configuration.Impl.Local;
using Sync.Desktop.Core.Diagnostics.SelfDiagnostic;

using NLog;

namespace Sync.Desktop.Core.Application.SelfDiagnostic
{
    public sealed class ConfigurationDbInconsistentIssueHandler : ISelfDiagnosticHandler
    {
        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();
        private static readonly string ConfigurationDbName = "Configuration";

        private readonly ISymmetricEncryptor symmetricEncryptor;
        private readonly ISyncFolderPathStartupValidator syncFolderPathStartupValidator;
        private readonly string dataFolderPath;

        public ConfigurationDbInconsistentIssueHandler(ISymmetricEncryptor symmetricEncryptor,
            ISyncFolderPathStartupValidator syncFolderPathStartupValidator, string dataFolderPath)
        {
            Guard.NotNull(symmetricEncryptor, "symmetricEncryptor");
            Guard.NotNull(syncFolderPathStartupValidator, "syncFolderPathStartupValidator");
            Guard.NotNull(dataFolderPath, "dataFolderPath");

            this.symmetricEncryptor = symmetricEncryptor;
            this.syncFolderPathStartupValidator = syncFolderPathStartupValidator;
            this.dataFolderPath = dataFolderPath;
        }

        /// <summary>
        /// Returns a (detected, recovered) pair. With recovery off, a detected issue gives (true,
        /// false); when nothing is detected the result is (false, false) whatever the flag.
        /// </summary>
        public SelfDiagnosticScanIssueResult Run(bool enableAutoRecovery)
        {
            bool issueDetected = this.Detect();
            if (issueDetected)
            {
                if (enableAutoRecovery)
                {
                    // Recovery drops the whole Configuration database, so every stored
                    // configuration row is lost, not only the inconsistent one.
                    bool success = this.DropConfigurationDatabase();

                    return new SelfDiagnosticScanIssueResult(true, success);
                }
            }

            return new SelfDiagnosticScanIssueResult(issueDetected, false);
        }

        /// <summary>
        /// A null or empty sync folder counts as consistent, so a row with no folder never triggers
        /// recovery. Only a non-empty path that the validator rejects does.
        /// </summary>
        private bool IsConfigurationConsistent(ConfigurationRow configurationRow)
        {
            return string.IsNullOrEmpty(configurationRow.SyncFolder) || 
                this.syncFolderPathStartupValidator.IsValid(configurationRow.SyncFolder);
        }

        /// <summary>
        /// True means an issue. Creation or Start failures count as issues, while zero rows or more
        /// than one row are logged and count as none, since only a lone row is checked.
        /// </summary>
        private bool Detect()
        {
            var connectionFactory = new DbConnectionFactory();
            LocalConfigurationRepository localConfigurationRepository;
            try
            {
                localConfigurationRepository = new LocalConfigurationRepository(connectionFactory, this.symmetricEncryptor);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Cannot create LocalConfigurationRepository");
                // we can't continue here as something serious is wrong
                return true;
            }

            // Initialize is outside any try, so an exception here leaves Detect and Run instead of
            // being reported as a detected issue.
            localConfigurationRepository.Initialize(this.dataFolderPath);
            try
            {
                ((Service)localConfigurationRepository).Start();
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Cannot start LocalConfigurationRepository");
                // we can't continue here as something serious is wrong
                return true;
            }

            // The repository is running from here on, so the finally block stops it on every path,
            // including the early returns below.
            try
            {
                var configurationRows = localConfigurationRepository.ReadConfigurationRows().ToList();
                if (configurationRows.Count == 0)
                {
                    Logger.Info("No configurations found");
                    return false;
                }
                if (configurationRows.Count > 1)
                {
                    Logger.Warn("Multiply configurations found");
                    return false;
                }
                var configurationRow = configurationRows[0];
                if (!this.IsConfigurationConsistent(configurationRow))
                {
                    return true;
                }
            }
            finally
            {
                ((Service)localConfigurationRepository).Stop();
            }

            return false;
        }

        private bool DropConfigurationDatabase()
        {
            var dbManagementService = new DbManagementService(this.dataFolderPath);
            // The method returns true once DropDatabase returns, so the recovery result it reports
            // is never false.
            dbManagementService.DropDatabase(ConfigurationDbName);
            Logger.Info("Database '{0}' has been deleted", ConfigurationDbName);
            return true;
        }
    }
}
