using System;
using System.IO;
using NLog;
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Utils.Extensions;
using Sync.Desktop.Core.Application.Entities;
using Sync.Desktop.Core.Application.Shell;
using Sync.Desktop.Core.Common.IO;
using Sync.Desktop.Core.Common.MappingsValidation;
using Sync.Desktop.Core.Common.Services.Impl;
using Sync.Desktop.Core.Common.StateMachine;
using Sync.Desktop.Core.Configuration.Impl.Local;
using Sync.Desktop.Core.Engine;
using Sync.Desktop.Core.Items.Impl.Services.Repository;
using Sync.Desktop.Core.Items.Personalization;

namespace Sync.Desktop.Core.Application.Impl {
	/// <summary>  Service for handling Change SyncFolder operation </summary>
	public class RemapService : Service, IRemapService
	{
		private const long MaximumBatchSize = 5242880L;

		private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
		private readonly IFileSystem fileSystem;
		private readonly StateMachine<RemapState> remapStateMachine;
		private readonly IItemRepository itemRepository;
		private readonly ILocalConfigurationRepository localConfigurationRepository;
		private readonly IRemapFolderPathValidator remapFolderPathValidator;
		private readonly ISyncFolderManager syncFolderManager;
        private readonly IMappingApplicationDataManager mappingApplicationDataManager;
	    private readonly IMappingSettingsManager mappingSettingsManager;
		private readonly object lockObject = new object();

		private string destinationFolder;
		private string syncFolder;
		private bool changeLocationWasInvokedOnStart = false;
		private bool restartWasInvoked;

		public RemapService(IFileSystem fileSystem,
							IItemRepository itemRepository,
							ILocalConfigurationRepository localConfigurationRepository,
							IRemapFolderPathValidator remapFolderPathValidator,
                            ISyncFolderManager syncFolderManager,  
                            IMappingApplicationDataManager mappingApplicationDataManager,
                            IMappingSettingsManager mappingSettingsManager)
        {
			fileSystem.NotNull("fileSystem");
			syncFolderManager.NotNull("syncFolderManager");
			remapFolderPathValidator.NotNull("remapFolderPathValidator");
		    mappingApplicationDataManager.NotNull("mappingApplicationDataManager");

            this.syncFolderManager = syncFolderManager;
            this.mappingApplicationDataManager = mappingApplicationDataManager;
		    this.mappingSettingsManager = mappingSettingsManager;
		    this.fileSystem = fileSystem;
			this.itemRepository = itemRepository;
			this.remapFolderPathValidator = remapFolderPathValidator;
			this.remapStateMachine = CreateStateMachine();
			this.localConfigurationRepository = localConfigurationRepository;

			this.remapStateMachine.StateChanged += this.RemapStateMachineOnStateChanged;
		}

		#region IStartableService overrides
	    protected override void DoStart()
	    {
		    this.destinationFolder = this.localConfigurationRepository.GetDestSyncFolder();
		    this.syncFolder = this.localConfigurationRepository.GetSyncFolder();
			if (!string.IsNullOrWhiteSpace(this.destinationFolder))
			{
				this.changeLocationWasInvokedOnStart = true;
				var remapState = (RemapState) this.localConfigurationRepository.GetRemapState();
				this.remapStateMachine.ExecuteTransition(remapState.IsOneOf(RemapState.Initializing, RemapState.Copying)
					? RemapState.Cancellation
					: remapState);
			}
	    } 
		#endregion

	    #region Private method

        /// <summary> Do remap procedure with progress and problem actions with entry parameters: destination remap folder path, progress action, problem action  
        /// </summary>
        /// <param name="destinationFolderPath">Destination remap folder path</param>
	    /// <param name="progressAction">Progress action with five entry parameters: number of processed files, number of total files, processed size of files, total size of files, current state of remap process  </param>
        /// <param name="problemAction">Problem action with one entry parameter, can broadcasts about remap result </param>
        /// <exception cref="InvalidOperationException">While executing some condition specified for each operation </exception>
		private void DoRemap(string destinationFolderPath, Action<int, int, long, long, RemapState> progressAction, Action<MappedFolderLocalValidationResult> problemAction)
		{
			if (this.ApplicationStopRequested == null)
			{
				throw new InvalidOperationException("No synchronization stopper event subscribers");
			}

			this.destinationFolder = destinationFolderPath;
			this.syncFolder = this.localConfigurationRepository.GetSyncFolder();

			this.ApplicationStopRequested.RaiseEvent(this);
			Logger.Info("Stopping synchronization before remap");

			var syncFolderInfo = this.fileSystem.GetExtendedFolderInfo(this.syncFolder);
		    var overallSize = syncFolderInfo.Size;
		    var overallFiles = syncFolderInfo.NumberOfFiles;
			var filesTransferred = 0;
            var transferredSize = 0L;
		    try
			{
				this.CopyProcessEvent = null;
				this.ProblemProcessEvent = null;

				if (progressAction != null)
				{
					this.CopyProcessEvent += (sender, args) =>
						{
							transferredSize += args.BatchSize;
							filesTransferred += args.NumberOfFiles; 
							progressAction(filesTransferred, overallFiles, transferredSize, overallSize, args.CurrentState);
						};
				}

				if (problemAction != null)
				{
					this.ProblemProcessEvent += (sender, result) => { problemAction(result.Result); };
				}

				if (this.remapStateMachine.CurrentState == RemapState.Idle)
				{ this.remapStateMachine.ExecuteTransition(RemapState.Initializing); }
				else 
				{ 
					this.remapStateMachine.ExecuteTransitionIfAllowed(this.remapStateMachine.CurrentState);
				}
			}
			catch (Exception ex)
			{ 
				Logger.Info(ex, "ChangingLocation was not completed due to following error."); 
				this.RestartApplication();
			}

			if (this.remapStateMachine.CurrentState == RemapState.Idle)
			{
				this.RestartApplication();
			}
		}

		/// <summary>
		/// Restarts the application incl. cloud service.
		/// </summary>
		private void RestartApplication()
		{
			if (this.ApplicationRestartRequested == null)
			{
				throw new InvalidOperationException("No synchronization starter event subscribers");
			}

			lock (this.lockObject)
			{
				if (!this.restartWasInvoked)
				{
					this.restartWasInvoked = true;
					this.ApplicationRestartRequested.RaiseEvent(this);
				}
			}

			// just to stop executing
			if (this.changeLocationWasInvokedOnStart)
			{
				throw new StopException("Stop from RemapService");
			}
		}

		/// <summary>
		/// Creates a new change sync folder state machine.
		/// </summary>
		/// <returns>
		/// The RemapState state machine.
		/// </returns>
        private StateMachine<RemapState> CreateStateMachine()
		{
			return StateMachine<RemapState>.GetBuilder(RemapState.Idle)
			   .HasTransitionTo(RemapState.Idle)
			   .HasTransitionTo(RemapState.Initializing)
			   .HasTransitionTo(RemapState.Copying)
			   .HasTransitionTo(RemapState.CommitDeletion)
			   .HasTransitionTo(RemapState.ConfigurationCommit)
			   .HasTransitionTo(RemapState.ItemsRemap)
			   .HasTransitionTo(RemapState.Moving)
			   .HasTransitionTo(RemapState.Cancellation)
			   .State(RemapState.Initializing)
				   .HasTransitionTo(RemapState.Initializing)
				   .HasTransitionTo(RemapState.Moving)
				   .HasTransitionTo(RemapState.Copying)
				   .HasTransitionTo(RemapState.Cancellation)
				   .OnEntry(this.OnRemapStarted)
			   .State(RemapState.Moving)
				   .HasTransitionTo(RemapState.Moving)
				   .HasTransitionTo(RemapState.Copying)
				   .HasTransitionTo(RemapState.ItemsRemap)
				   .HasTransitionTo(RemapState.Cancellation)
				   .OnEntry(this.OnMoveStarted)
			   .State(RemapState.Copying)
				   .HasTransitionTo(RemapState.Copying)
				   .HasTransitionTo(RemapState.CommitDeletion)
				   .HasTransitionTo(RemapState.Cancellation)
				   .OnEntry(this.OnCopyStarted)
			   .State(RemapState.CommitDeletion)
				   .HasTransitionTo(RemapState.CommitDeletion)
				   .HasTransitionTo(RemapState.ItemsRemap)
				   .HasTransitionTo(RemapState.Cancellation)
				   .OnEntry(this.OnCommitDeletionStarted)
			   .State(RemapState.ItemsRemap)
				   .HasTransitionTo(RemapState.ItemsRemap)
				   .HasTransitionTo(RemapState.ConfigurationCommit)
				   .HasTransitionTo(RemapState.Cancellation)
				   .OnEntry(this.OnItemsRemapStarted)
			   .State(RemapState.ConfigurationCommit)
				   .HasTransitionTo(RemapState.ConfigurationCommit)
				   .HasTransitionTo(RemapState.Idle)
				   .HasTransitionTo(RemapState.Cancellation)
				   .OnEntry(this.OnConfigurationCommitStarted)
			   .State(RemapState.Cancellation)
				   .HasTransitionTo(RemapState.Cancellation)
				   .HasTransitionTo(RemapState.Idle)
				   .OnEntry(this.OnCancellation)
			   .Build();
		}

       /// <summary> Actions performing after remapping folder canceled  </summary>
        private void OnCancellation()
        {
            Logger.Debug("Canceling change location process.");
			this.localConfigurationRepository.SaveDestSyncFolder(null);
						this.remapStateMachine.ExecuteTransitionIfAllowed(RemapState.Idle);
			this.RestartApplication();
        }

        /// <summary> Actions performing before remapping folder operation completed </summary>
        private void OnConfigurationCommitStarted()
        {
            Logger.Debug("Committing configuration.");
            if (!string.IsNullOrWhiteSpace(this.localConfigurationRepository.GetDestSyncFolder()))
			{
				this.localConfigurationRepository.ApplyDestFolder();
			}

			this.syncFolderManager.PrepareSyncFolder(this.destinationFolder, shouldCopyUserGuide: false);
            this.syncFolderManager.UnregisterLinkInFileManager(this.syncFolder);
            this.syncFolderManager.RegisterLinkInFileManager(this.destinationFolder);
	        this.remapStateMachine.ExecuteTransitionIfAllowed(RemapState.Idle);
			this.RestartApplication();
		}

        /// <summary> Actions performing before item remapping operation completed </summary>
        private void OnItemsRemapStarted()
        {
            Logger.Debug("Remapping items to '{0}' started.", this.destinationFolder);
            var oldPath = LocalPath.Create(this.syncFolder);
            var newPath = LocalPath.Create(this.destinationFolder);

		    MappingSetting setting;
		    if (mappingSettingsManager.TryGet(oldPath, out setting))
		    {
				mappingSettingsManager.Remove(setting.LocalPath);
				mappingSettingsManager.AddOrUpdate(new MappingSetting(newPath, setting.ServerPath, setting.FileSpacePath,
				                                                      setting.MappingState));
		    }

            this.itemRepository.RemapItems(oldPath, newPath);
			mappingSettingsManager.SaveChanges();
		    this.remapStateMachine.ExecuteTransitionIfAllowed(RemapState.ConfigurationCommit);
        }

        /// <summary> Actions performing before deleting old folder from file system operation completed </summary>
        private void OnCommitDeletionStarted()
        {
            try
            {
                Logger.Info("Attempt to drop directory {0}", this.syncFolder);
                this.fileSystem.TryDeleteFolder(this.syncFolder);
                Logger.Info("Directory {0} deleted successfully.", this.syncFolder);
            }
            catch (Exception ex)
            {
                Logger.InfoException(ex, "Could not remove files from {0}.", this.syncFolder);
            }
            finally
			{
				this.remapStateMachine.ExecuteTransitionIfAllowed(RemapState.ItemsRemap);
			}
        }

        /// <summary> Actions performing before copying whole folder operation completed </summary>
       private void OnCopyStarted()
       {
            try
			{
				Logger.Info("Attempt to copy directory '{0}' to '{1}'", this.syncFolder, this.destinationFolder);
				this.fileSystem.CopyFolder(this.syncFolder, this.destinationFolder, true, (batchSize, files) => this.CopyProcessEvent.RaiseEvent(this, new CopyProcessEventArgs(files, batchSize)));
				Logger.Info("Directory '{0}' successfully copied to '{1}'.", this.syncFolder, this.destinationFolder);
				this.remapStateMachine.ExecuteTransitionIfAllowed(RemapState.CommitDeletion);
			}
			catch (IOException ioException)
			{
				Logger.InfoException(ioException, "InOut Error was handled while copying from '{0}' to '{1}", this.syncFolder, this.destinationFolder);
                if (this.fileSystem.GetDriveInfo(this.destinationFolder).FreeSpace < 10485760L)
			    {
			        if (this.ProblemProcessEvent != null)
			        {
			            this.ProblemProcessEvent.RaiseEvent(this, new ProblemEventArgs(MappedFolderLocalValidationResult.InsufficientSpace));
			        }
			        else
			        {
			            // If ProblemProcessEvent is null we are in the initial sync state and initial sync handler was triggered before the message box
			            // Due to the above we are not able to provide the exact error message, so we have to cancel the whole operation 
			            Logger.Info("Can't raise problem event. Going to cancellation");
			            this.remapStateMachine.ExecuteTransitionIfAllowed(RemapState.Cancellation);
			        }
			    }
			    else
                {
                    this.ProblemProcessEvent.RaiseEvent(this, new ProblemEventArgs(MappedFolderLocalValidationResult.ChangeLocationUnspecificIOError));
                    this.remapStateMachine.ExecuteTransitionIfAllowed(RemapState.Cancellation);
                }
			}
			catch (Exception ex)
			{
				Logger.InfoException(ex, "Error was handled while copying from '{0}' to '{1}", this.syncFolder, this.destinationFolder);
				this.ProblemProcessEvent.RaiseEvent(this, new ProblemEventArgs(MappedFolderLocalValidationResult.ChangeLocationUnspecificIOError));
				this.remapStateMachine.ExecuteTransitionIfAllowed(RemapState.Cancellation);
			}
        }

        /// <summary> Actions performing before moving whole folder operation completed </summary>
        private void OnMoveStarted()
        {
			try
			{
				if (!this.IsFolderAlreadyMoved())
				{
                    Logger.Info("Attempt to move directory '{0}' to '{1}'", this.syncFolder, this.destinationFolder);
                    this.mappingApplicationDataManager.RemoveApplicationDataFolderFromMapping(LocalPath.Create(this.syncFolder));
				    this.fileSystem.UnlockFolder(this.syncFolder);
					this.fileSystem.MoveFolder(this.syncFolder, this.destinationFolder);
					Logger.Info("Directory '{0}' successfully moved to '{1}'.", this.syncFolder, this.destinationFolder);
					this.remapStateMachine.ExecuteTransitionIfAllowed(RemapState.ItemsRemap);
				}
				else
				{
					Logger.Info("Directory '{0}' is already moved to '{1}'", this.syncFolder, this.destinationFolder);
					this.remapStateMachine.ExecuteTransitionIfAllowed(RemapState.ItemsRemap);
				}
			}
			catch (Exception ex)
			{
				Logger.InfoException(ex, "Could not move files from {0} to {1}.", this.syncFolder, this.destinationFolder);
				this.remapStateMachine.ExecuteTransitionIfAllowed(RemapState.Copying);
			}
        }

        /// <summary> Actions performing before remap operation completed </summary>
		private void OnRemapStarted()
		{
			Logger.Debug("Changing location to '{0}' started.", this.destinationFolder);

			this.localConfigurationRepository.SaveDestSyncFolder(this.destinationFolder);

			var currentSyncFolderDrive = this.fileSystem.GetDriveInfo(this.syncFolder);
			var destinationFolderDrive = this.fileSystem.GetDriveInfo(this.destinationFolder);

			this.remapStateMachine.ExecuteTransitionIfAllowed(currentSyncFolderDrive == destinationFolderDrive
				? RemapState.Moving
				: RemapState.Copying);
		}

        /// <summary> Processes states for Operation State Machine </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="stateChangedEventArgs">Arguments with new state for changing location state machine</param>
        private void RemapStateMachineOnStateChanged(object sender, StateChangedEventArgs<RemapState> stateChangedEventArgs)
		{
			this.CopyProcessEvent.RaiseEvent(this, new CopyProcessEventArgs(stateChangedEventArgs.NewState));
			this.localConfigurationRepository.SaveRemapState((int) stateChangedEventArgs.NewState);
        }

        /// <summary> Check operation state to be still in old sync state </summary>
        private bool IsFolderAlreadyMoved()
		{
			return this.fileSystem.FolderExists(this.destinationFolder) && !this.fileSystem.FolderExists(this.syncFolder);
        }

        #endregion

        #region Interface IRemapService implementation

		/// <summary> Remap with destination path entry parameters </summary>
        /// <param name="destinationPath">Destination remap folder path</param>
        public void Remap(string destinationPath) 
        {
            this.Remap(destinationPath, null, null);
        }

        ///<summary> Remap with destination path, progress and problem action entry parameters  
        /// </summary>
        /// <param name="destinationPath">Destination remap folder path</param>
        /// <param name="progressAction">Progress action with five entry parameters: number of processed files, number of total files, processed size of files, total size of files, current state of remap process  </param>
        /// <param name="problemAction">Problem action with one entry parameter, can broadcasts about remap result</param>
        public void Remap(string destinationPath, Action<int, int, long, long, RemapState> progressAction, Action<MappedFolderLocalValidationResult> problemAction)
        {
            this.DoRemap(destinationPath, progressAction, problemAction);
        }

		/// <summary>
		/// Gets the result of the sync path to validate 
		/// For the result see <see cref="MappedFolderLocalValidationResult"/>
		/// </summary>
		/// <param name="syncLocationPath">
		/// The sync Location Path.
		/// </param>
		public MappedFolderLocalValidationResult ValidatePath(string syncLocationPath)
		{
			return this.remapFolderPathValidator.ValidateRemapPath(syncLocationPath);
        }

        /// <summary> Local event on stopping remap operation or changing location </summary>
        public event EventHandler ApplicationStopRequested;

        /// <summary> Local event on restarting remap operation or changing location </summary>
        public event EventHandler ApplicationRestartRequested;

        /// <summary> Local event on copying or moving current folder into new destination </summary>
        private event EventHandler<CopyProcessEventArgs> CopyProcessEvent;
		
        /// <summary> Local event on processing problem with remapping folder operation </summary>
        private event EventHandler<ProblemEventArgs> ProblemProcessEvent;

        #endregion
    }
}
