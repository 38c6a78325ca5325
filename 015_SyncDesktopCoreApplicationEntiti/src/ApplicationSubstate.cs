namespace Sync.Desktop.Core.Application.Entities
{
    /// <summary>
    /// Describes the sub-state of the application for the initialization and shutdwon states.
    /// </summary>
    public enum ApplicationSubstate
    {
        /// <summary>
        /// The application is running in "normal" mode.
        /// </summary>
        None,

        /// <summary>
        /// The application instance has been created.
        /// </summary>
        Uninitialized,

        /// <summary>
        /// Busy setting up internals.
        /// </summary>
        Initializing,

        /// <summary>
        /// Waiting for startup.
        /// </summary>
        Initialized,

        /// <summary>
        /// Reading local data.
        /// </summary>
        LoadingLocalConfiguration,

        /// <summary>
        /// Waiting for user to enter credentials.
        /// </summary>
        WaitingForCredentials,

        /// <summary>
        /// Busy checking credentials.
        /// </summary>
        LoggingIn,

        CannotVerifyStoredCredentials,
        /// <summary>
        /// Waiting for the Panes to finish loading.
        /// </summary>
        LoggedIn,

        /// <summary>
        /// Waiting for the user to confirm a new sync root.
        /// </summary>
        WaitingForSyncFolderSettings,

        CheckingForReset,

        /// <summary>
        /// Sync Client is running application updates.
        /// </summary>
        Updating,

        /// <summary>
        /// Busy resuming synchronization.
        /// </summary>
        Resuming,

        /// <summary>
        /// Waiting for user to set up selective sync settings.
        /// </summary>
        WaitingForSelectiveSyncSettings,

        /// <summary>
        /// Busy disabling gathering and updates and such while moving sync-folder.
        /// </summary>
        ChangingLocation,

        /// <summary>
        /// The application is fully started.
        /// </summary>
        SyncEnabled,

        /// <summary>
        /// Application is paused until further notice.
        /// </summary>
        SyncDisabled,

        Offline,
        RegisterExternalComponents,
        CheckForWipe,
        SyncServiceApiStarted,
        WaitingForClientCategory,

        /// <summary>
        /// Busy registering the client with the server.
        /// </summary>
        RegisteringClient,

        FailedToRegisterClient,
        Created,
        RestoringAttempt,
        ClientRegistrationFailed,
        StartingExtendedApi,
        Stopped,
        Disabled,
        SyncingMetadata,
        WaitingToResume,
        Undefined,
        SetupInProgress,
        NotInitialized,
        CheckingForWipe,
        RegisteringClientFailed,
        Logged,
        LoggingInFailed,
        Registered,
        ConfiguringSyncFolder,
        Running,
        WaitingAuthentication,
        PreparingUserIndex,
        RestoringSavedConfiguration
    }
}
