using System;
using System.Collections.Generic;
using System.Linq;

using Sync.Common.Entities;
using Sync.Common.Utils;
using Sync.Desktop.Core.Common.Interprocess;
using Sync.Common.Contracts;

namespace Sync.Desktop.Core.Application
{
	public class ApplicationSettings
	{
		/// <summary>
		/// Path to folder where application executable is located.
		/// </summary>
		public string ApplicationFolderPath { get; set; }

		/// <summary>
		/// Path to folder where log files should be saved.
		/// </summary>
		public string LogFolderPath { get; set; }

        /// <summary>
        /// Path to File with the newer version's information.
        /// </summary>
        public string ClientUpdateInfosStoragePath { get; set; }

		/// <summary>
		/// The location of the SyncPod folder
		/// </summary>
		public string SyncFolderPath { get; set; }
		
		/// <summary>
		/// The location of the SyncPod documents folder
		/// </summary>
		public string DocumentsFolderPath { get; set; }

		/// <summary>
		/// The location of the SyncPod desktop folder
		/// </summary>
		public string DesktopFolderPath { get; set; }

		/// <summary>
		/// Path to downloads folder on local system.
		/// </summary>
		public string DownloadsFolderPath { get; set; }

		/// <summary>
		/// Path to music folder on local system.
		/// </summary>
		public string MusicFolderPath { get; set; }

		/// <summary>
		/// Path to pictures folder on local system.
		/// </summary>
		public string PicturesFolderPath { get; set; }

		/// <summary>
		/// Path to videos folder on local system.
		/// </summary>
		public string VideosFolderPath { get; set; }

		/// <summary>
		/// Client type.
		/// </summary>
		public string ClientType { get; set; }

        /// <summary>
        /// TCP Server enable or disable option.
        /// </summary>
        public bool EnableTcpServer { get; set; }

		/// <summary>
		/// TCP Server port.
		/// </summary>
		public int? TcpServerPort { get; set; }

		/// <summary>
		/// TCP Server timeout.
		/// </summary>
		public TimeSpan? TcpServerTimeout { get; set; }

		/// <summary>
		/// Http Server enable or disable option.
		/// </summary>
		public bool EnableHttpServer { get; set; }

		/// <summary>
		/// Http Server port.
		/// </summary>
		public int? HttpServerPort { get; set; }

		/// <summary>
		/// Http Server timeout.
		/// </summary>
		public TimeSpan? HttpServerTimeout { get; set; }

		/// <summary>
		/// Named Pipe Server enable or disable option.
		/// </summary>
		public bool EnableNamedPipeServer { get; set; }

		/// <summary>
		/// Named Pipe Server timeout.
		/// </summary>
		public TimeSpan? NamedPipeServerTimeout { get; set; }

		/// <summary>
		/// Auto update enable or disable option.
		/// </summary>
		public bool? EnableAutoUpdate { get; set; }

		/// <summary>
		/// Update check interval.
		/// </summary>
		public TimeSpan? UpdateCheckInterval { get; set; }

		/// <summary>
		/// Diagnostic service base uri.
		/// </summary>
		public Uri DiagnosticServiceBaseUri { get; set; }

		/// <summary>
		/// Locator service base uri.
		/// </summary>
		public Uri LocatorServiceBaseUri { get; set; }

		/// <summary>
		/// User name.
		/// </summary>
		public string UserName { get; set; }

		/// <summary>
		/// Password.
		/// </summary>
		public string Password { get; set; }

		/// <summary>
		/// First run actions enable or disable option.
		/// </summary>
		public bool? EnableFirstRunActions { get; set; }

		/// <summary>
		/// Single instance mode enable or disable option.
		/// </summary>
		public bool? EnableSingleInstanceMode { get; set;	}

		/// <summary>
		/// Gets or sets whether to open SyncFolder in OS explorer on tray application start or not.
		/// </summary>
		public bool? OpenSyncFolderOnStart { get; set; }

		/// <summary>
		/// Reset client state setting.
		/// </summary>
		public bool? ResetClient { get; set; }

		/// <summary>
		/// Disable auto restart in diagnostic mode.
		/// </summary>
		public bool DisableAutoRestartInDiagnosticMode { get; set; }

		/// <summary>
		/// Diagnostic mode setting.
		/// </summary>
		public bool EnableDiagnostic { get; set; }

		/// <summary>
		/// Disable auto recovery setting.
		/// </summary>
		public bool DisableAutoRecovery { get; set; }

		/// <summary>
		/// Recovery attempt setting.
		/// </summary>
		public int? RecoveryAttempt { get; set; }

		/// <summary>
		/// Maximum recovery attempts.
		/// </summary>
		public int MaxRecoveryAttempts { get; set; }

		/// <summary>
		/// Gets or sets whether client needs to wipe data on start or not.
		/// </summary>
		public bool? WipeData { get; set; }

		/// <summary>
		/// Point where application starts from
		/// </summary>
		public string FeedbackSource { get; set; }

		/// <summary>
		/// Customization ID
		/// </summary>
		public string CustomizationID { get; set; }

		/// <summary>
		/// Enables polling event source
		/// </summary>
		public bool EnablePollingEventSource { get; set; }

		/// <summary>
		/// Enables message bus event source
		/// </summary>
		public bool EnableMessageBusEventSource { get; set; }

		/// <summary>
		/// Polling event source polling period
		/// </summary>
		public TimeSpan? EventPollingPeriod { get; set; }

		/// <summary>
		/// Whether to show notifications or not.
		/// </summary>
		public bool AreNotificationsEnabled { get; set; }

		/// <summary>
		/// Whether to show product tips or not.
		/// </summary>
		public bool AreProductTipsEnabled { get; set; }

		/// <summary>
		/// Notification bubble visibility timeout.
		/// </summary>
		public TimeSpan NotificationBubbleVisibilityTimeout { get; set; }

		/// <summary>
		/// Interval between two successive notification bubble appearences.
		/// </summary>
		public TimeSpan? NotificationBubbleAppearanceInterval { get; set; }

		/// <summary>
		/// Whether to show ProcessID in TrayApp's ToolTip or not.
		/// </summary>
		public bool ShowProcessIDInToolTip { get; set; }

		/// <summary>
		/// The prefix to be shown in the TrayApp's ToolTip.
		/// </summary>
		public string TooltipPrefix { get; set; }

		/// <summary>
		/// Whether to enable or disable tooltip over the options enable TooltipPrefix and ShowProcessIDInToolTip
		/// </summary>
		public bool DisableTooltip { get; set; }

		/// <summary>
		/// Gets or sets instance ID.
		/// </summary>
		public string InstanceID { get; set; }

		/// <summary>
		/// FileSyncAppTrayApplicationDataPath
		/// </summary>
		public string FileSyncAppTrayApplicationDataPath { get; set; }

		/// <summary>
		/// Specifies the Kernel Namespace in which the Kernel ObjectS are created.
		/// </summary>
        public KernelObjectNamespace KernelObjectNamespace { get; set; }

		/// <summary>
		/// To enable or disable viewing a folder during remapping
		/// </summary>
		public bool SelectSyncFolderInSettingsEnabled { get; set; }

        /// <summary>
        /// Path to user profile folder
        /// </summary>
        public string UserProfilePath { get; set; }

        /// <summary>
        /// Flag, whether to enable sync folder checks for remap to documents and desktop
        /// </summary>
        public bool ValidateRemapToDocumentsAndDesktop { get; set; }

        /// <summary>
        /// Policy Application New UI flag
        /// </summary>
        public bool ShowPolicyApprovalWindow { get; set; }

        /// <summary>
        /// Sync Safe Mode
        /// </summary>
        public int  MaxSafeItemsCountCheckInterval { get; set; }
        
        public ClientCategory ClientCategory { get; set; }

        public string UnifiedLoginClientId { get; set; }

        public Uri UnifiedLoginPageUri { get; set; }

        public Uri UnifiedLoginRedirectUri { get; set; }

        /// <summary>
        /// Enables testing service that listen to all received tcp requests, parses xml body and redirects to corresponding iteminfo tcp handler
        /// </summary>
        public bool EnableTestingService { get; set; }

	    public bool DisableAutoUpdate { get; set; }

        public SyncByDefaultShareProcessingBehaviour SyncByDefaultShareProcessingBehaviour { get; set; }
        
		public ApplicationSettings Copy()
		{
			return new ApplicationSettings
			{
				ApplicationFolderPath = ApplicationFolderPath,
				LogFolderPath = LogFolderPath,
                UserProfilePath = UserProfilePath,
                ClientUpdateInfosStoragePath = ClientUpdateInfosStoragePath,
				SyncFolderPath = SyncFolderPath,
				DocumentsFolderPath = DocumentsFolderPath,
				DesktopFolderPath = DesktopFolderPath,
				DownloadsFolderPath = DownloadsFolderPath,
				MusicFolderPath = MusicFolderPath,
				PicturesFolderPath = PicturesFolderPath,
				VideosFolderPath = VideosFolderPath,
				ClientType = ClientType,
                ClientCategory = ClientCategory,
                EnableTcpServer = EnableTcpServer,
				TcpServerPort = TcpServerPort,
				TcpServerTimeout = TcpServerTimeout,
				EnableHttpServer = EnableHttpServer,
				HttpServerPort = HttpServerPort,
				HttpServerTimeout = HttpServerTimeout,
				EnableNamedPipeServer = EnableNamedPipeServer,
				NamedPipeServerTimeout = NamedPipeServerTimeout,
				EnableAutoUpdate = EnableAutoUpdate,
				UpdateCheckInterval = UpdateCheckInterval,
				DiagnosticServiceBaseUri = DiagnosticServiceBaseUri,
				LocatorServiceBaseUri = LocatorServiceBaseUri,
				UserName = UserName,
				Password = Password,
				EnableFirstRunActions = EnableFirstRunActions,
				EnableSingleInstanceMode = EnableSingleInstanceMode,
				OpenSyncFolderOnStart = OpenSyncFolderOnStart,
                DisableAutoRestartInDiagnosticMode = DisableAutoRestartInDiagnosticMode,
                ResetClient = ResetClient,
                EnableDiagnostic = EnableDiagnostic,
                DisableAutoRecovery = DisableAutoRecovery,
                RecoveryAttempt = RecoveryAttempt,
                MaxRecoveryAttempts = MaxRecoveryAttempts,
                WipeData = WipeData,
                FeedbackSource = FeedbackSource,
				CustomizationID = CustomizationID,
				EnablePollingEventSource = EnablePollingEventSource,
				EventPollingPeriod = EventPollingPeriod, 
				EnableMessageBusEventSource = EnableMessageBusEventSource,
				AreNotificationsEnabled = AreNotificationsEnabled,
				AreProductTipsEnabled = AreProductTipsEnabled,
				NotificationBubbleVisibilityTimeout = NotificationBubbleVisibilityTimeout,
				ShowProcessIDInToolTip = ShowProcessIDInToolTip,
				TooltipPrefix = TooltipPrefix,
				NotificationBubbleAppearanceInterval = NotificationBubbleAppearanceInterval,
				DisableTooltip = DisableTooltip,
				InstanceID = InstanceID,
				KernelObjectNamespace = KernelObjectNamespace,
                FileSyncAppTrayApplicationDataPath = FileSyncAppTrayApplicationDataPath,
                SelectSyncFolderInSettingsEnabled = SelectSyncFolderInSettingsEnabled,
                ValidateRemapToDocumentsAndDesktop = ValidateRemapToDocumentsAndDesktop,
                ShowPolicyApprovalWindow = ShowPolicyApprovalWindow,
                MaxSafeItemsCountCheckInterval = MaxSafeItemsCountCheckInterval,
                UnifiedLoginClientId = UnifiedLoginClientId,
                UnifiedLoginPageUri = UnifiedLoginPageUri,
                UnifiedLoginRedirectUri = UnifiedLoginRedirectUri,
				EnableTestingService = EnableTestingService,
			    DisableAutoUpdate = DisableAutoUpdate,
			    SyncByDefaultShareProcessingBehaviour = SyncByDefaultShareProcessingBehaviour
			};
		}

        public override string ToString()
        {
            var dict = new Dictionary<string, object>
                {
                    { ApplicationSettingsKeys.ApplicationFolderPathKey, ApplicationFolderPath },
                    { ApplicationSettingsKeys.LogFolderPathKey, LogFolderPath },
                    { ApplicationSettingsKeys.ClientUpdateInfosStoragePathKey, ClientUpdateInfosStoragePath },
                    { ApplicationSettingsKeys.UserProfilePathKey, UserProfilePath },
                    { ApplicationSettingsKeys.SyncFolderPathKey, SyncFolderPath },
                    { ApplicationSettingsKeys.DocumentsFolderPathKey, DocumentsFolderPath },
                    { ApplicationSettingsKeys.DesktopFolderPathKey, DesktopFolderPath },
                    { ApplicationSettingsKeys.DownloadsFolderPathKey, DownloadsFolderPath },
                    { ApplicationSettingsKeys.MusicFolderPathKey, MusicFolderPath },
                    { ApplicationSettingsKeys.PicturesFolderPathKey, PicturesFolderPath },
                    { ApplicationSettingsKeys.VideosFolderPathKey, VideosFolderPath },
                    { ApplicationSettingsKeys.ClientTypeKey, ClientType },
                    { ApplicationSettingsKeys.ClientCategoryKey, ClientCategory },
                    { ApplicationSettingsKeys.EnableTcpServerKey, EnableTcpServer },
                    { ApplicationSettingsKeys.TcpServerPortKey, TcpServerPort },
                    { ApplicationSettingsKeys.TcpServerTimeoutKey, TcpServerTimeout },
                    { ApplicationSettingsKeys.EnableHttpServerKey, EnableHttpServer },
                    { ApplicationSettingsKeys.HttpServerPortKey, HttpServerPort },
                    { ApplicationSettingsKeys.HttpServerTimeoutKey, HttpServerTimeout },
                    { ApplicationSettingsKeys.EnableNamedPipeServerKey, EnableNamedPipeServer },
                    { ApplicationSettingsKeys.NamedPipeServerTimeoutKey, NamedPipeServerTimeout },
                    { ApplicationSettingsKeys.EnableAutoUpdateKey, EnableAutoUpdate },
                    { ApplicationSettingsKeys.UpdateCheckIntervalKey, UpdateCheckInterval },
                    { ApplicationSettingsKeys.DiagnosticServiceBaseUriKey, DiagnosticServiceBaseUri },
                    { ApplicationSettingsKeys.LocatorServiceBaseUriKey, LocatorServiceBaseUri },
                    { ApplicationSettingsKeys.UserNameKey, UserName },
                    { ApplicationSettingsKeys.PasswordKey, String.IsNullOrEmpty(Password) ? Password : "********" },
                    { ApplicationSettingsKeys.EnableFirstRunActionsKey, EnableFirstRunActions },
                    { ApplicationSettingsKeys.EnableSingleInstanceModeKey, EnableSingleInstanceMode },
                    { ApplicationSettingsKeys.OpenSyncFolderOnStartKey, OpenSyncFolderOnStart },
                    { ApplicationSettingsKeys.EnableDiagnosticKey, EnableDiagnostic },
                    { ApplicationSettingsKeys.DisableAutoRestartInDiagnosticModeKey, DisableAutoRestartInDiagnosticMode },
                    { ApplicationSettingsKeys.DisableAutoRecoveryKey, DisableAutoRecovery },
                    { ApplicationSettingsKeys.RecoveryAttemptKey, RecoveryAttempt },
                    { ApplicationSettingsKeys.MaxRecoveryAttemtpsKey, MaxRecoveryAttempts },
                    { ApplicationSettingsKeys.ResetClientKey, ResetClient },
                    { ApplicationSettingsKeys.WipeDataKey, WipeData },
                    { ApplicationSettingsKeys.FeedbackSourceKey, FeedbackSource },
                    { ApplicationSettingsKeys.CustomizationIDKey, CustomizationID },
                    { ApplicationSettingsKeys.EnablePollingEventSourceKey, EnablePollingEventSource },
                    { ApplicationSettingsKeys.EventPollingPeriodKey, EventPollingPeriod },
                    { ApplicationSettingsKeys.EnableMessageBusEventSourceKey, EnableMessageBusEventSource },
                    { ApplicationSettingsKeys.AreNotificationsEnabledKey, AreNotificationsEnabled },
                    { ApplicationSettingsKeys.AreProductTipsEnabledKey, AreProductTipsEnabled },
                    { ApplicationSettingsKeys.NotificationBubbleVisibilityTimeoutKey, NotificationBubbleVisibilityTimeout },
                    { ApplicationSettingsKeys.NotificationBubbleAppearanceIntervalKey, NotificationBubbleAppearanceInterval },
                    { ApplicationSettingsKeys.ShowProcessIDInToolTipKey, ShowProcessIDInToolTip },
                    { ApplicationSettingsKeys.TooltipPrefixKey, TooltipPrefix },
                    { ApplicationSettingsKeys.DisableTooltipKey, DisableTooltip },
                    { ApplicationSettingsKeys.InstanceIDKey, InstanceID },
                    { ApplicationSettingsKeys.FileSyncAppTrayApplicationDataPathKey, FileSyncAppTrayApplicationDataPath },
                    { ApplicationSettingsKeys.KernelObjectNamespaceKey, KernelObjectNamespace },
                    { ApplicationSettingsKeys.SelectSyncFolderInSettingsEnabledKey, SelectSyncFolderInSettingsEnabled },
                    { ApplicationSettingsKeys.ValidateRemapToDocumentsAndDesktopKey, ValidateRemapToDocumentsAndDesktop },
                    { ApplicationSettingsKeys.MaxSafeItemsCountCheckIntervalKey, MaxSafeItemsCountCheckInterval },
                    { ApplicationSettingsKeys.UnifiedLoginClientIdKey, UnifiedLoginClientId },
                    { ApplicationSettingsKeys.UnifiedLoginPageUriKey, UnifiedLoginPageUri },
                    { ApplicationSettingsKeys.UnifiedLoginRedirectUriKey, UnifiedLoginRedirectUri },
                    { ApplicationSettingsKeys.EnableTestingServiceKey, EnableTestingService },
                    { ApplicationSettingsKeys.DisableAutoUpdateKey, DisableAutoUpdate },
                    { ApplicationSettingsKeys.SyncByDefaultShareProcessingBehaviourKey, SyncByDefaultShareProcessingBehaviour }
                };

            return String.Join(", ", dict.Select(x => String.Format("{0}: {1}", x.Key, x.Value)));
        } 
	}
}
