/*
 * Names every application setting as a static string, so settings readers,
 * ApplicationSettings.ToString and the restart logic use one spelling per setting. The values are
 * plain readonly fields, not constants, and are compared as written, except that
 * ApplicationRestartHelper matches PasswordKey case-insensitively when masking.
 * ExcludeFromRestartKeys lists the settings that ApplicationRestartHelper strips before
 * relaunching. Those settings act only on the run that received them.
 */
using System.Linq;

using Sync.Common.Utils.Settings;
using Sync.Desktop.Core.Common.Settings;

namespace Sync.Desktop.Core.Application
{
    public static class ApplicationSettingsKeys
    {
        public static readonly string LogFolderPathKey = "LogFolderPath";
        /// <summary>
        /// Carries the ID of the process to wait for. StartNewAppInstance sets it, and because it
        /// is excluded from the restart args, each relaunch receives only its launcher's ID rather
        /// than an inherited one.
        /// </summary>
        public static readonly string WaitForProcessToExit = "WaitForProcessToExit";

        public static readonly string ApplicationFolderPathKey = "ApplicationFolderPath";
        public static readonly string SyncFolderPathKey = "SyncFolderPath";
        public static readonly string DocumentsFolderPathKey = "DocumentsFolderPath";
        public static readonly string DesktopFolderPathKey = "DesktopFolderPath";

        public static readonly string ClientTypeKey = "ClientType";
        public static readonly string EnableTcpServerKey = "EnableTcpServer";
        public static readonly string TcpServerPortKey = "TcpServerPort";
        public static readonly string TcpServerTimeoutKey = "TcpServerTimeout";
        public static readonly string EnableNamedPipeServerKey = "EnableNamedPipeServer";
        public static readonly string NamedPipeServerTimeoutKey = "NamedPipeServerTimeout";        
        public static readonly string EnableAutoUpdateKey = "EnableAutoUpdate";
        public static readonly string UpdateCheckIntervalKey = "UpdateCheckInterval";
        public static readonly string DiagnosticServiceBaseUriKey = "DiagnosticServiceBaseUri";
        public static readonly string LocatorServiceBaseUriKey = "LocatorServiceBaseUri";
        public static readonly string FeedbackSourceKey = "FeedbackSource";
        public static readonly string UserNameKey = "UserName";
        /// <summary>
        /// Its value is shown as asterisks in ApplicationSettings.ToString when non-empty, and
        /// always in the restart log line.
        /// </summary>
        public static readonly string PasswordKey = "Password";
        public static readonly string EnableFirstRunActionsKey = "EnableFirstRunActions";
        public static readonly string OpenSyncFolderOnStartKey = "OpenSyncFolderOnStart";
        public static readonly string EnableSingleInstanceModeKey = "EnableSingleInstanceMode";
        /// <summary>
        /// Excluded from restart, so a reset requested for one start is not repeated when the
        /// application relaunches itself.
        /// </summary>
        public static readonly string ResetClientKey = "ResetClient";
        public static readonly string DisableAutoRestartInDiagnosticModeKey = "DisableAutoRestartInDiagnosticMode";
        /// <summary>
        /// Excluded from restart, so this value is not passed on to the relaunched process.
        /// </summary>
        public static readonly string EnableDiagnosticKey = "EnableDiagnostic";
        public static readonly string DisableAutoRecoveryKey = "DisableAutoRecovery";
        /// <summary>
        /// Not passed on at restart; a caller wanting a new attempt number must supply it through
        /// additionalCommandLineArgs, which are merged after the exclusion.
        /// </summary>
        public static readonly string RecoveryAttemptKey = "RecoveryAttempt";
        /// <summary>
        /// The string is spelled exactly as ToString emits it; editing it changes the setting's
        /// name everywhere this key is used.
        /// </summary>
        public static readonly string MaxRecoveryAttemtpsKey = "MaxRecoveryAttemtps";
        /// <summary>
        /// Excluded from restart, so a wipe runs only for the start that asked for it.
        /// </summary>
        public static readonly string WipeDataKey = "WipeData";        
        public static readonly string CustomizationIDKey = "CustomizationID";
        public static readonly string EnablePollingEventSourceKey = "EnablePollingEventSource";
        public static readonly string EnableMessageBusEventSourceKey = "EnableMessageBusEventSource";
        public static readonly string EventPollingPeriodKey = "EventPollingPeriod";
        public static readonly string AreNotificationsEnabledKey = "AreNotificationsEnabled";
        public static readonly string AreProductTipsEnabledKey = "AreProductTipsEnabled";
        public static readonly string NotificationBubbleVisibilityTimeoutKey = "NotificationBubbleVisibilityTimeout";
        public static readonly string NotificationBubbleAppearanceIntervalKey = "NotificationBubbleAppearanceInterval";
        public static readonly string ShowProcessIDInToolTipKey = "ShowProcessIDInToolTip";
        public static readonly string TooltipPrefixKey = "TooltipPrefix";
        public static readonly string DisableTooltipKey = "DisableTooltip";
        public static readonly string InstanceIDKey = "InstanceID";
        public static readonly string KernelObjectNamespaceKey = "KernelObjectNamespace";
        public static readonly string SelectSyncFolderInSettingsEnabledKey = "SelectSyncFolderInSettingsEnabled";
		public static readonly string UserProfilePathKey = "UserProfilePath";
        public static readonly string ValidateRemapToDocumentsAndDesktopKey = "ValidateRemapToDocumentsAndDesktop";
        public static readonly string ShowPolicyApprovalWindowKey = "ShowPolicyApprovalWindow";
        public static readonly string MaxSafeItemsCountCheckIntervalKey = "MaxSafeItemsCountCheckInterval";
 
        public static readonly string DownloadsFolderPathKey = "DownloadsFolderPath";
        public static readonly string MusicFolderPathKey = "MusicFolderPath";
        public static readonly string PicturesFolderPathKey = "PicturesFolderPath";
        public static readonly string VideosFolderPathKey = "VideosFolderPath";

        public static readonly string ClientCategoryKey = "ClientCategory";

        public static readonly string ClientUpdateInfosStoragePathKey = "ClientUpdateInfosStoragePath";

        public static readonly string UnifiedLoginClientIdKey = "UnifiedLoginClientId";
        public static readonly string UnifiedLoginPageUriKey = "UnifiedLoginPageUri";
        public static readonly string UnifiedLoginRedirectUriKey = "UnifiedLoginRedirectUri";

        public static readonly string FileSyncAppTrayApplicationDataPathKey = "FileSyncAppTrayApplicationDataPath";
		public static readonly string EnableTestingServiceKey = "EnableTestingService";
	    public static readonly string EnableHttpServerKey = "EnableHttpServer";
	    public static readonly string HttpServerPortKey = "HttpServerPort";
	    public static readonly string HttpServerTimeoutKey = "HttpServerTimeout";
	    public static readonly string DisableAutoUpdateKey = "DisableAutoUpdate";

		public static readonly string SyncByDefaultShareProcessingBehaviourKey = "SyncByDefaultShareProcessingBehaviour";

		/// <summary>
		/// Gets list of settings which are excluded from restart settings.
		/// </summary>
		public static string[] ExcludeFromRestartKeys
		{
			// Builds a new array on every read, so a caller that edits the result cannot change
			// the list other callers see.
			get
			{
				// Five keys. StartNewAppInstance merges its additionalCommandLineArgs after these
				// are removed, so a caller can still pass one of them explicitly for a single
				// relaunch.
				return new[]
				{
					WaitForProcessToExit,
					ResetClientKey,
					WipeDataKey,
					EnableDiagnosticKey,
					RecoveryAttemptKey
				};
			}
		}
    }
}
