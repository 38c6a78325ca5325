using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Sync.Common.Utils;
using Sync.Common.Utils.Settings;
using Sync.Desktop.Core.Application.Entities;
using Sync.Desktop.Core.Common;
using Sync.Desktop.Core.Common.Interprocess;
using Sync.Desktop.Core.Common.Settings;
using Sync.Common.Entities;
using Sync.Desktop.Resources;

namespace Sync.Desktop.Core.Application.Impl
{
    /// <summary>
    ///     A base class for application settings initializers
    /// </summary>
    public abstract class ApplicationSettingsManager : IApplicationSettingsManager
    {
        /// <summary>
        /// Returns default path to the client update infos storage in the file system
        /// </summary>
        protected abstract string GetDefaultClientUpdateInfosStoragePath();


        /// <summary>
        /// Returns default path to desktop folder in the file system
        /// </summary>
        protected abstract string GetDefaultDesktopFolderPath();

        /// <summary>
        /// Returns default path to documents folder in the file system
        /// </summary>
        protected abstract string GetDefaultDocumentsFolderPath();

        /// <summary>
        /// Returns default path to the application in the file system
        /// </summary>
        protected abstract string GetDefaultApplicationFolderPath();

        /// <summary>
        /// Returns default path to the sync folder in the file system.
        /// </summary>
        /// <returns> A path to sync folder if succeeded, null otherwise </returns>
        protected abstract string GetDefaultSyncFolderPath();

        /// <summary>
        /// Returns default client type
        /// </summary>
        protected abstract string GetDefaultClientType();

        /// <summary>
        /// Returns default feedback source
        /// </summary>
        protected abstract string GetDefaultFeedbackSource();

        /// <summary>
        /// Gets the default kernel object namespace
        /// </summary>
        protected abstract KernelObjectNamespace GetDefaultKernelObjectNamespace();

        /// <summary>
        /// Gets a boolean value indicating whether a TCP Server should be started by default.
        /// </summary>
        /// <returns> True if the TCP Server should run by default, false otherwise. </returns>
        protected abstract bool EnableTcpServerByDefault();

        /// <summary>
        /// Gets a boolean value indicating whether a named pipe server should be started by default.
        /// </summary>
        /// <returns> True if the named pipe server should run by default, false otherwise. </returns>
        protected abstract bool EnableNamedPipeServerByDefault();

        /// <summary>
        /// Returns default path to the downloads folder in the file system.
        /// </summary>
        protected abstract string GetDefaultDownloadsFolderPath();


        /// <summary>
        /// Returns default path to the music folder in the file system.
        /// </summary>
        protected abstract string GetDefaultMusicFolderPath();

        /// <summary>
        /// Returns default path to the pictures folder in the file system.
        /// </summary>
        protected abstract string GetDefaultPicturesFolderPath();

        /// <summary>
        /// Returns default path to the videos folder in the file system.
        /// </summary>
        protected abstract string GetDefaultVideosFodlerPath();

        /// <summary>
        ///     Gets client settings.
        /// </summary>
        /// <returns>The client settings.</returns>
        public virtual ApplicationSettings GetSettings()
        {
            var sources = GetSettingsSources().ToList();
            var applicationFolderPath = new SettingsReader(sources).GetStringExpandingVars(ApplicationSettingsKeys.ApplicationFolderPathKey);
            applicationFolderPath = applicationFolderPath ?? GetDefaultApplicationFolderPath();
            sources.Add(
                new CustomStorageSettingsSource(
                    new ApplicationFolderBasedSettingsStorageFactory(applicationFolderPath).Create()));

            var settingsReader = new SettingsReader(sources);

            var settings = new ApplicationSettings
                {
                    ApplicationFolderPath = applicationFolderPath,
                    LogFolderPath = settingsReader.GetStringExpandingVars(ApplicationSettingsKeys.LogFolderPathKey) ??
                                    GetDefaultLogFolderPath(applicationFolderPath),
                    SyncFolderPath = settingsReader.GetStringExpandingVars(ApplicationSettingsKeys.SyncFolderPathKey) ?? GetDefaultSyncFolderPath(),
                    DocumentsFolderPath =
                        settingsReader.GetStringExpandingVars(ApplicationSettingsKeys.DocumentsFolderPathKey) ??
                        GetDefaultDocumentsFolderPath(),
                    DesktopFolderPath =
                        settingsReader.GetStringExpandingVars(ApplicationSettingsKeys.DesktopFolderPathKey) ??
                        GetDefaultDesktopFolderPath(),
                    ClientType = settingsReader.GetString(ApplicationSettingsKeys.ClientTypeKey) ?? GetDefaultClientType(),
                    EnableTcpServer = settingsReader.GetBool(ApplicationSettingsKeys.EnableTcpServerKey) ??  EnableTcpServerByDefault(),
                    TcpServerPort = settingsReader.GetInt(ApplicationSettingsKeys.TcpServerPortKey),
                    TcpServerTimeout = settingsReader.GetTimeSpan(ApplicationSettingsKeys.TcpServerTimeoutKey),
                    EnableNamedPipeServer = settingsReader.GetBool(ApplicationSettingsKeys.EnableNamedPipeServerKey) ?? EnableNamedPipeServerByDefault(),
                    NamedPipeServerTimeout = settingsReader.GetTimeSpan(ApplicationSettingsKeys.NamedPipeServerTimeoutKey),
                    EnableAutoUpdate = settingsReader.GetBool(ApplicationSettingsKeys.EnableAutoUpdateKey),
                    UpdateCheckInterval = settingsReader.GetTimeSpan(ApplicationSettingsKeys.UpdateCheckIntervalKey),
                    DiagnosticServiceBaseUri = settingsReader.GetUri(ApplicationSettingsKeys.DiagnosticServiceBaseUriKey),
                    LocatorServiceBaseUri = settingsReader.GetUri(ApplicationSettingsKeys.LocatorServiceBaseUriKey),
                    UserName = settingsReader.GetString(ApplicationSettingsKeys.UserNameKey),
                    Password = settingsReader.GetString(ApplicationSettingsKeys.PasswordKey),
                    EnableFirstRunActions = settingsReader.GetBool(ApplicationSettingsKeys.EnableFirstRunActionsKey),
                    EnableSingleInstanceMode = settingsReader.GetBool(ApplicationSettingsKeys.EnableSingleInstanceModeKey),
                    OpenSyncFolderOnStart = settingsReader.GetBool(ApplicationSettingsKeys.OpenSyncFolderOnStartKey),
                    ResetClient = settingsReader.GetBool(ApplicationSettingsKeys.ResetClientKey),
                    DisableAutoRestartInDiagnosticMode = settingsReader.GetBool(ApplicationSettingsKeys.DisableAutoRestartInDiagnosticModeKey) ?? false,
                    EnableDiagnostic = settingsReader.GetBool(ApplicationSettingsKeys.EnableDiagnosticKey) ?? false,
                    DisableAutoRecovery = settingsReader.GetBool(ApplicationSettingsKeys.DisableAutoRecoveryKey) ?? false,
                    RecoveryAttempt = settingsReader.GetInt(ApplicationSettingsKeys.RecoveryAttemptKey),
                    MaxRecoveryAttempts = settingsReader.GetInt(ApplicationSettingsKeys.MaxRecoveryAttemtpsKey) ?? 3,
                    WipeData = settingsReader.GetBool(ApplicationSettingsKeys.WipeDataKey),
                    FeedbackSource = settingsReader.GetString(ApplicationSettingsKeys.FeedbackSourceKey) ?? GetDefaultFeedbackSource(),
                    CustomizationID = settingsReader.GetString(ApplicationSettingsKeys.CustomizationIDKey) ?? GetDefaultCustomizationID(),
                    EnablePollingEventSource = settingsReader.GetBool(ApplicationSettingsKeys.EnablePollingEventSourceKey) ?? true,
                    EnableMessageBusEventSource = settingsReader.GetBool(ApplicationSettingsKeys.EnableMessageBusEventSourceKey) ?? true,
                    EventPollingPeriod = settingsReader.GetTimeSpan(ApplicationSettingsKeys.EventPollingPeriodKey),
                    AreNotificationsEnabled = settingsReader.GetBool(ApplicationSettingsKeys.AreNotificationsEnabledKey) ?? true,
                    AreProductTipsEnabled = settingsReader.GetBool(ApplicationSettingsKeys.AreProductTipsEnabledKey) ?? true,
                    ShowProcessIDInToolTip = settingsReader.GetBool(ApplicationSettingsKeys.ShowProcessIDInToolTipKey) ?? false,
                    NotificationBubbleVisibilityTimeout = settingsReader.GetTimeSpan(ApplicationSettingsKeys.NotificationBubbleVisibilityTimeoutKey) ?? TimeSpan.FromSeconds(10),
                    NotificationBubbleAppearanceInterval = settingsReader.GetTimeSpan(ApplicationSettingsKeys.NotificationBubbleAppearanceIntervalKey),
                    TooltipPrefix = settingsReader.GetString(ApplicationSettingsKeys.TooltipPrefixKey) ?? string.Empty,
                    DisableTooltip = settingsReader.GetBool(ApplicationSettingsKeys.DisableTooltipKey) ?? false,
                    InstanceID = settingsReader.GetString(ApplicationSettingsKeys.InstanceIDKey),
                    KernelObjectNamespace = settingsReader.GetEnum<KernelObjectNamespace>(ApplicationSettingsKeys.KernelObjectNamespaceKey) ?? GetDefaultKernelObjectNamespace(),
                    SelectSyncFolderInSettingsEnabled = settingsReader.GetBool(ApplicationSettingsKeys.SelectSyncFolderInSettingsEnabledKey) ?? false,
                    UserProfilePath = settingsReader.GetString(ApplicationSettingsKeys.UserProfilePathKey) ?? GetDefaultUserProfilePath(),
                    ValidateRemapToDocumentsAndDesktop = settingsReader.GetBool(ApplicationSettingsKeys.ValidateRemapToDocumentsAndDesktopKey) ?? true,
                    ShowPolicyApprovalWindow = settingsReader.GetBool(ApplicationSettingsKeys.ShowPolicyApprovalWindowKey) ?? true,
                    MaxSafeItemsCountCheckInterval = settingsReader.GetInt(ApplicationSettingsKeys.MaxSafeItemsCountCheckIntervalKey) ?? 120000,
                    DownloadsFolderPath = settingsReader.GetStringExpandingVars(ApplicationSettingsKeys.DownloadsFolderPathKey) ??
                                          GetDefaultDownloadsFolderPath(),
                    MusicFolderPath = settingsReader.GetStringExpandingVars(ApplicationSettingsKeys.MusicFolderPathKey) ??
                                          GetDefaultMusicFolderPath(),
                    PicturesFolderPath = settingsReader.GetStringExpandingVars(ApplicationSettingsKeys.PicturesFolderPathKey) ??
                                          GetDefaultPicturesFolderPath(),
                    VideosFolderPath = settingsReader.GetStringExpandingVars(ApplicationSettingsKeys.VideosFolderPathKey) ??
                                          GetDefaultVideosFodlerPath(),
                    ClientCategory =
                        settingsReader.GetEnum<ClientCategory>(ApplicationSettingsKeys.ClientCategoryKey) ??
                        default(ClientCategory),
                    ClientUpdateInfosStoragePath = settingsReader.GetStringExpandingVars(ApplicationSettingsKeys.ClientUpdateInfosStoragePathKey) ?? GetDefaultClientUpdateInfosStoragePath(),
                    UnifiedLoginClientId = settingsReader.GetString(ApplicationSettingsKeys.UnifiedLoginClientIdKey),
                    UnifiedLoginPageUri = settingsReader.GetUri(ApplicationSettingsKeys.UnifiedLoginPageUriKey),
                    UnifiedLoginRedirectUri = settingsReader.GetUri(ApplicationSettingsKeys.UnifiedLoginRedirectUriKey),
                    EnableTestingService = settingsReader.GetBool(ApplicationSettingsKeys.EnableTestingServiceKey) ?? false,
                    EnableHttpServer = settingsReader.GetBool(ApplicationSettingsKeys.EnableHttpServerKey) ?? GetDefaultEnableHttpServer(),
                    HttpServerPort = settingsReader.GetInt(ApplicationSettingsKeys.HttpServerPortKey),
                    DisableAutoUpdate = settingsReader.GetBool(ApplicationSettingsKeys.DisableAutoUpdateKey) ?? false,
                    SyncByDefaultShareProcessingBehaviour = GetSyncByDefaultShareProcessingBehaviour(),
                };
                
            return settings;
        }

        protected virtual IEnumerable<ISettingsSource> GetSettingsSources()
        {
            yield return new CommandLineSettingsSource();
            yield return new EnvironmentVariableSettingsSource();
            yield return new AppConfigSettingsSource();
        }

        protected virtual SyncByDefaultShareProcessingBehaviour GetSyncByDefaultShareProcessingBehaviour()
        {
            return default(SyncByDefaultShareProcessingBehaviour);
        }

        /// <summary>
        /// Returns customization id used in the application.
        /// </summary>
        protected virtual string GetDefaultCustomizationID()
        {
            return CommonResources.CustomizationID;
        }

        /// <summary>
        ///     Returns default log folder path in file system.
        /// </summary>
        /// <param name="applicationLogFolderPath">
        ///     Path to a log folder of the application.
        /// </param>
        /// <returns>A path to log folder if succeeded, null otherwise</returns>
        protected virtual string GetDefaultLogFolderPath(string applicationLogFolderPath)
        {
            return Path.Combine(applicationLogFolderPath, LogFolderName);
        }

        protected const string UpdaterFolderName = "Updater";
        protected const string ClientsFolderName = "Clients";
        protected const string LogFolderName = "Logs";

        /// <summary>
        /// Returns default HttpServer settings
        /// </summary>
        protected virtual bool GetDefaultEnableHttpServer()
        {
            return false;
        }

        /// <summary>
        /// Returns default user profile home folder
        /// </summary>
        protected virtual string GetDefaultUserProfilePath()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        }

        /// <summary>
        ///     Gets the common application data path.
        /// </summary>
        /// <returns> Path to the common application data if succeeded.Throws otherwise. </returns>
        /// <exception cref="SyncException">
        ///     Thrown when unable to resolve path to Common Application
        ///     Data.
        /// </exception>
        protected virtual string GetDefaultCommonApplicationDataPath()
        {
            var commonApplicationDataFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            if (commonApplicationDataFolderPath == string.Empty)
            {
                throw new SyncException("Cannot resolve path to Common Application Data.");
            }

            return commonApplicationDataFolderPath;
        }
    }
}
