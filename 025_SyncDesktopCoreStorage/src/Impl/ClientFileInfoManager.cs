/*
 * Tracks the editor and upload state of locally open synced files, shares each file's status with
 * other clients over the message bus, and keeps the reports that other clients send back about the
 * same files. Editor reports come in through UpdateEditorFileStates, item manager change and
 * remove events bring upload and sync progress, and message bus reports fill each file's coeditor
 * list. All of this lives in one dictionary guarded by lockObject, and statuses are gathered under
 * the lock but sent after it is released. DoStart must run first to read the current user and
 * client IDs, subscribe to events and schedule a check every 10 seconds that drops idle or closed
 * entries. The same entries also cache each file's version list for GetByLocalPath.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using Sync.Common.Contracts;
using Sync.Common.Entities.Contacts;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Entities.Identities;
using Sync.Common.Entities.Permissions;
using Sync.Common.Utils.Extensions;
using Sync.Desktop.Core.Application.Entities;
using Sync.Desktop.Core.Common.Services.Impl;
using Sync.Desktop.Core.Common.Tasks;
using Sync.Desktop.Core.Common.Tasks.Impl;
using Sync.Desktop.Core.Common.Time;
using Sync.Desktop.Core.Configuration;
using Sync.Desktop.Core.Items;
using Sync.Desktop.Core.Items.Dto;
using Sync.Desktop.Core.Items.Events;
using Sync.Desktop.Core.Items.StateMachine;
using Sync.Desktop.Core.Policies;
using Sync.Desktop.Core.Storage.Items;
using Sync.Server.WebServices.StorageService.Client.MessageBus;
using Sync.Server.WebServices.StorageService.Client.StorageService;

namespace Sync.Desktop.Core.Storage.Impl
{
    public partial class ClientFileInfoManager : Service, IClientFileInfoManager, IFileVersionsProvider
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly IItemManager itemManager;
        private readonly IMessageBusClient messageBusClient;
        private readonly ITaskScheduler taskScheduler;
        private readonly ITimeService timeService;
        private readonly IConfigurationManager configurationManager;
        private readonly IFileManager fileManager;

        /// <summary>
        /// Set in DoStart. Together with currentClientID it lets incoming reports from this same
        /// client be recognised.
        /// </summary>
        private GuidIdentity currentUserID;
        /// <summary>
        /// Also breaks ties in IsMasterCoeditorForFile when two clients have the same first edit
        /// date.
        /// </summary>
        private Guid currentClientID;

        /// <summary>
        /// Handle returned by the scheduler in DoStart. It stays null until then, which is why
        /// DoStop checks it.
        /// </summary>
        private IScheduleItem checkFileStateScheduleItem;

        /// <summary>
        /// An entry whose editor state has not been refreshed for this long can be removed by
        /// ShouldDeleteFileState.
        /// </summary>
        private static readonly TimeSpan IdleTimeout = TimeSpan.FromSeconds(30);
        /// <summary>
        /// How long an entry is kept after the editor reports the file closed, unless an upload is
        /// still pending.
        /// </summary>
        private static readonly TimeSpan AfterCloseRequestTimeout = TimeSpan.FromSeconds(10);

        /// <summary>
        /// Passed as both the first delay and the repeat interval of the cleanup task.
        /// </summary>
        private static readonly TimeSpan CheckFileStateInterval = TimeSpan.FromSeconds(10);

        /// <summary>
        /// Guards clientFileStates and the mutable state objects inside its values. Message bus
        /// sends are made outside it.
        /// </summary>
        private readonly object lockObject = new object();
        /// <summary>
        /// Keyed by item ID, local path and server path. Each value holds the editor state, the
        /// item manager state, the coeditors and the cached file versions.
        /// </summary>
        private readonly Dictionary<ClientFileInfoKey, ClientFileInfo> clientFileStates = new Dictionary<ClientFileInfoKey, ClientFileInfo>();

        /// <summary>
        /// Only checks and stores dependencies. Nothing is subscribed or scheduled until DoStart.
        /// </summary>
        public ClientFileInfoManager(
            IItemManager itemManager,
            IMessageBusClient messageBusClient,
            ITaskScheduler taskScheduler,
            ITimeService timeService,
            IConfigurationManager configurationManager,
            IFileManager fileManager)
        {
            Guard.NotNull(itemManager, "itemManager");
            Guard.NotNull(messageBusClient, "messageBusClient");
            Guard.NotNull(taskScheduler, "taskScheduler");
            Guard.NotNull(timeService, "timeService");
            Guard.NotNull(configurationManager, "configurationManager");
            Guard.NotNull(fileManager, "fileManager");

            this.taskScheduler = taskScheduler;
            this.timeService = timeService;

            this.itemManager = itemManager;
            this.messageBusClient = messageBusClient;
            this.configurationManager = configurationManager;
            this.fileManager = fileManager;
        }

        /// <summary>
        /// Applies a batch of editor reports. Paths are first resolved to mapped items through the
        /// item manager outside the lock. The entries are then created or updated under the lock,
        /// and the statuses to broadcast are collected and sent once the lock is released.
        /// </summary>
        public void UpdateEditorFileStates(List<EditorFileStateInfo> infos)
        {
            Guard.NotNull(infos, "infos");

            // Reports whose path has no mapped item, or whose item's server version is not Valid,
            // drop out here and are then ignored by the loop below.
            var localPathToItemDto =
                infos.Select(x => x.FilePath).Distinct().ToList()
                    .Select(path =>
                        itemManager.FindMappedItem(new LocalItemKey(path, FileSystemEntryType.File)))
                    .Where(item => item != null && item.ServerVersionBase.State == ItemVersionState.Valid)
                    .ToDictionary(y => y.PathMapping.LocalPath, y => y);

            // Statuses collected under the lock and sent after it is released.
            var fileStates = new Dictionary<ClientFileInfoKey, ClientFileStatus>();

            lock (lockObject)
            {
                foreach (var editorFileStateInfo in infos)
                {
                    // Stays null when this report causes no status to be broadcast.
                    ClientFileStatus? stateToSend = null;

                    var currentClientEditorState = ClientFileInfoHelper.ConvertFileState(editorFileStateInfo.State);

                    if (localPathToItemDto.ContainsKey(editorFileStateInfo.FilePath))
                    {
                        var itemDto = localPathToItemDto[editorFileStateInfo.FilePath];

                        var clientFileInfoKey = new ClientFileInfoKey(itemDto.ID, editorFileStateInfo.FilePath, itemDto.PathMapping.ServerPath);
                        PermissionLevel permissionLevel;

                        if (clientFileStates.ContainsKey(clientFileInfoKey))
                        {
                            var clientFileStateInfo = clientFileStates[clientFileInfoKey].FileStateInfo;
                            var oldStatus = clientFileStateInfo.EditorFileState.State.ToClientFileStatus();

                            // If the file was only opened and never looked saved, the entry is
                            // removed at once and the close status is sent. Otherwise only the
                            // close time is stored, and the timeout task removes the entry 10
                            // seconds later, once no upload status is pending.
                            if (editorFileStateInfo.State == EditorFileState.Closed)
                            {
                                Logger.Debug("File {0} was closed in the editor", editorFileStateInfo.FilePath);

                                if (oldStatus == ClientFileStatus.FileStateOpenedButHaventSaved &&
                                    !clientFileStateInfo.WasPossiblySaved)
                                {
                                    clientFileStates.Remove(clientFileInfoKey);
                                    stateToSend = (currentClientEditorState.ToClientFileStatus());
                                }
                                else
                                {
                                    clientFileStateInfo.CloseRequestFromEditorAppTime = timeService.GetCurrentTime();
                                }
                            }
                            else
                            {
                                // A broadcast is considered only when the editor state actually
                                // changes. A repeated state is just re-timestamped below.
                                if (clientFileStateInfo.EditorFileState.State != currentClientEditorState)
                                {
                                    Logger.Debug("Updating opened document state from {0} to {1}", oldStatus, currentClientEditorState);

                                    // Going from synced back to having changes marks the file as
                                    // possibly saved. A later close then waits for the timeout
                                    // instead of removing the entry at once.
                                    if (currentClientEditorState == EditorClientFileStatus.OpenedWithChanges
                                        && oldStatus == ClientFileStatus.FileContentVersionSynced)
                                    {
                                        clientFileStateInfo.WasPossiblySaved = true;
                                    }

                                    // While the item manager reports PendingUpload or Uploading,
                                    // that upload status is what coeditors see, so the editor
                                    // change is not sent.
                                    if (clientFileStateInfo.ItemManagerFileState.Status == null)
                                    {
                                        stateToSend = currentClientEditorState.ToClientFileStatus();
                                    }
                                }

                                // The timestamp is refreshed on every report, even an unchanged
                                // one, so an editor that keeps reporting keeps its entry from
                                // hitting IdleTimeout.
                                clientFileStateInfo.EditorFileState =
                                    new EditorClientFileState(currentClientEditorState, timeService.GetCurrentTime());
                            }

                            permissionLevel = clientFileStateInfo.ItemManagerFileState.PermissionLevel;
                        }
                        else
                        {
                            var itemDtoTemp = localPathToItemDto[editorFileStateInfo.FilePath];

                            // Files with sync disabled get no entry at all, so later item and
                            // message bus events ignore them.
                            if (!itemDtoTemp.IsSyncEnabled)
                            {
                                Logger.Info("File '{0}' is not sync enabled. Skipping it.", itemDtoTemp.PathMapping.LocalPath);
                                continue;
                            }

                            var clientFileStateInfo =
                                new ClientFileStateInfo(itemDtoTemp.PathMapping.ServerPath)
                                {
                                    EditorFileState = new EditorClientFileState(currentClientEditorState, timeService.GetCurrentTime()),
                                    ItemManagerFileState =
                                        ClientFileInfoHelper.ConvertItemState(itemDtoTemp)
                                };

                            // Versions are fetched while the lock is held. A failed fetch yields
                            // an empty version list rather than an exception.
                            clientFileStates.Add(clientFileInfoKey, new ClientFileInfo(clientFileStateInfo, GetClientFileVersions(clientFileInfoKey)));
                            Logger.Info("File '{0}' was opened for {1}", editorFileStateInfo.FilePath, currentClientEditorState);
                            stateToSend = ClientFileInfoHelper.GetStateToSend(clientFileStateInfo);
                            permissionLevel = clientFileStateInfo.ItemManagerFileState.PermissionLevel;
                        }

                        // Entries with no permission are still stored and updated, but their
                        // status is never broadcast.
                        if (stateToSend != null && permissionLevel != PermissionLevel.None)
                        {
                            fileStates.Add(clientFileInfoKey, stateToSend.Value);
                        }
                    }
                }
            }

            // Sending happens outside the lock. SendFileState takes the lock itself only to mark
            // the entry as sent.
            foreach (var fileState in fileStates)
            {
                SendFileState(fileState.Key, fileState.Value);
            }
        }

        /// <summary>
        /// Returns one entry per other user, or nothing when the path has no mapped item or no
        /// tracked entry.
        /// </summary>
        public IEnumerable<CoeditorInfo> GetFileCoeditors(LocalPath localPath)
        {
            Guard.NotNull(localPath, "localPath");

            var key = GetKeyForExistingMappedItem(localPath);

            lock (lockObject)
            {
                if (key != null && clientFileStates.ContainsKey(key))
                {
                    return GetCoeditorsToDisplay(clientFileStates[key].FileStateInfo.Coeditors);
                }
                else
                {
                    return Enumerable.Empty<CoeditorInfo>();
                }
            }
        }

        /// <summary>
        /// Decides whether this client edited the file first. No item or no entry means yes, and no
        /// first edit date of our own means no. Otherwise our date is compared with the earliest
        /// dated coeditor. Example: ours 10:00 and others 10:05 and undated gives oldest 10:05, and
        /// 10:00 &lt; 10:05 gives true. Reports from this client are stored as FirstEditDate, not
        /// as coeditors, so the list below holds only other clients.
        /// </summary>
        public bool IsMasterCoeditorForFile(LocalPath localPath)
        {
            Guard.NotNull(localPath, "localPath");

            var key = GetKeyForExistingMappedItem(localPath);

            if (key == null)
            {
                // without item we cannot deside who is the coeditor
                return true;
            }

            ClientFileStateInfo clientFileStateInfo;
            IOrderedEnumerable<CoeditorInfo> coeditorsWithDate;

            lock (lockObject)
            {
                if (!clientFileStates.ContainsKey(key))
                {
                    //we have no clientFileState, nobody is editing it so we are the master comditor
                    return true;
                }

                clientFileStateInfo = clientFileStates[key].FileStateInfo;

                if (clientFileStateInfo.FirstEditDate == null)
                {
                    //we can't be the master coeditor if we don't have a date (because we're not editing it)
                    return false;
                }

                if (clientFileStateInfo.Coeditors.Count == 0)
                {
                    //if we're editing it (from logic above) and there's no one else who is editing it
                    //we're the master coeditor
                    return true;
                }

                // Flattens user to client to coeditor and keeps only dated entries, earliest
                // first. The query is deferred and is enumerated by Any and First while the lock
                // is still held.
                coeditorsWithDate = clientFileStateInfo.Coeditors
                    .SelectMany(x => x.Value)
                    .Select(y => y.Value)
                    .Where(u => u.FirstEditDate != null)
                    .OrderBy(z => z.FirstEditDate.Value);

                //now get if the coeditor has the oldest time to edit this doc

                var oldestCoeditorDate = !coeditorsWithDate.Any() ? (DateTime?)null :
                    coeditorsWithDate.First().FirstEditDate;

                if (oldestCoeditorDate == null)
                {
                    //no other coeditor has an edit date, so we're the master coeditor
                    return true;
                }

                //since oldestCoeditorDate will have a date, we can compare dates directly.
                if (clientFileStateInfo.FirstEditDate.Value != oldestCoeditorDate.Value)
                {
                    return clientFileStateInfo.FirstEditDate.Value < oldestCoeditorDate;
                }

                //if there are multiple users with the same date, decide deterministically
                //by comparing client IDs. This is done in case there are two users that
                //are both editing with the same date (can happen if there's a network partition).
                return clientFileStateInfo.Coeditors.SelectMany(x => x.Value)
                    .Where(z => z.Value.FirstEditDate == oldestCoeditorDate)
                    .All(x => currentClientID.CompareTo(x.Key) < 0);
            }
        }

        /// <summary>
        /// Returns the cached version list for a mapped file and refetches it when the server
        /// revision is newer than the cached one. A file with no entry gets one with a blank editor
        /// state just to hold its versions.
        /// </summary>
        public FileVersions GetByLocalPath(LocalPath localPath, int maxVersionsCount)
        {
            Guard.NotNull(localPath, "localPath");

            var key = GetKeyForExistingMappedItem(localPath);
            var fileDto = itemManager.FindMappedItem(new LocalItemKey(localPath, FileSystemEntryType.File)) as FileDto;

            // Unmapped paths, non-file items and items whose server version is not Valid get an
            // empty result.
            if (key == null || fileDto == null || fileDto.ServerVersion.State != ItemVersionState.Valid)
            {
                return FileVersions.Empty();
            }

            lock (lockObject)
            {
                if (clientFileStates.ContainsKey(key))
                {
                    long storedRevision = clientFileStates[key].FileVersionsInfo.ServerFilespaceRevision;

                    // Example: cached revision 5 and server revision 7 trigger a refetch. The
                    // value is replaced by a copy that keeps the existing state info.
                    if (storedRevision < fileDto.ServerVersion.Revision)
                    {
                        clientFileStates[key] = clientFileStates[key].CopyWithNewFileVersionsInfo(GetClientFileVersions(key));
                    }
                }
                else
                {
                    clientFileStates.Add(key, new ClientFileInfo(new ClientFileStateInfo(key.ServerPath), GetClientFileVersions(key)));
                }

                var fileVersions = clientFileStates[key].FileVersionsInfo.FileVersions;

                // The flag says whether the list is complete. Example: 12 versions with a maximum
                // of 10 returns the first 10 and false, while 8 versions returns all of them and
                // true.
                if (fileVersions.Count() <= maxVersionsCount)
                {
                    return new FileVersions(fileVersions, true, clientFileStates[key].FileVersionsInfo.ServerFilespaceRevision);
                }

                return new FileVersions(fileVersions.Take(maxVersionsCount), false, clientFileStates[key].FileVersionsInfo.ServerFilespaceRevision);
            }
        }

        /// <summary>
        /// Run by the scheduled task. Entries past a timeout are removed only when no upload status
        /// is pending. Entries still uploading stay until the item manager reports them synced.
        /// </summary>
        internal void RemoveFileStatesAfterTimeout()
        {
            // Keys are collected first because the dictionary cannot be changed while it is being
            // enumerated.
            var filesToDelete = new List<ClientFileInfoKey>();

            lock (lockObject)
            {
                foreach (var fileState in clientFileStates.Where(x => ShouldDeleteFileState(x.Value.FileStateInfo)))
                {
                    if (fileState.Value.FileStateInfo.ItemManagerFileState.Status == null)
                    {
                        filesToDelete.Add(fileState.Key);
                    }
                }

                foreach (var fileToDelete in filesToDelete)
                {
                    clientFileStates.Remove(fileToDelete);
                }
            }

            // Closed statuses are sent after the lock is released.
            foreach (var clientFileInfoKey in filesToDelete)
            {
                SendFileState(clientFileInfoKey, ClientFileStatus.FileIsClosed);
            }
        }

        protected override void DoStart()
        {
            // The IDs are read before the handlers are subscribed, so every incoming report is
            // compared against real values.
            currentUserID = configurationManager.CurrentConfiguration.User.UserID;
            currentClientID = configurationManager.CurrentConfiguration.Client.ClientID;

            itemManager.ItemChanged += ItemManagerOnItemChanged;
            itemManager.ItemRemoved += ItemManagerOnItemRemoved;
            messageBusClient.ClientFileStatusEventReceived += MessageBusClientOnClientFileStatusEventReceived;
            messageBusClient.Connected += OnMessageBusConnected;

            checkFileStateScheduleItem =
                taskScheduler.AddTask(
                    new CheckClosedFilesTask(this),
                    DefaultTaskGroupID,
                    CheckFileStateInterval,
                    CheckFileStateInterval,
                    null);
        }

        /// <summary>
        /// Unsubscribes and stops the cleanup task. Tracked entries are kept.
        /// </summary>
        protected override void DoStop()
        {
            itemManager.ItemChanged -= ItemManagerOnItemChanged;
            itemManager.ItemRemoved -= ItemManagerOnItemRemoved;
            messageBusClient.ClientFileStatusEventReceived -= MessageBusClientOnClientFileStatusEventReceived;

            messageBusClient.Connected -= OnMessageBusConnected;

            if (checkFileStateScheduleItem != null)
            {
                taskScheduler.StopTask(checkFileStateScheduleItem);
            }
        }

        /// <summary>
        /// Only files with a local path that are already tracked are handled. Synced clears or ends
        /// the entry, PendingUpload and Uploading set the upload status, and any other state
        /// changes nothing.
        /// </summary>
        private void ItemManagerOnItemChanged(object sender, ItemChangedEventArgs itemChangedEventArgs)
        {
            var fileDto = itemChangedEventArgs.Item as FileDto;
            if (fileDto == null || fileDto.PathMapping.LocalPath == null)
            {
                return;
            }

            var clientFileInfoKey = GetClientFileInfoKey(fileDto);
            ClientFileStatus? state;

            lock (lockObject)
            {
                if (!clientFileStates.ContainsKey(clientFileInfoKey))
                {
                    return;
                }

                if (fileDto.State == ItemState.Synced)
                {
                    bool wasRemoved;
                    state = ProcessFileItemWasSyncedEvent(clientFileInfoKey, out wasRemoved);
                }
                else
                {
                    state = ProcessUploadItemStatesEvent(fileDto.State, clientFileStates[clientFileInfoKey].FileStateInfo);
                }
            }

            if (state.HasValue)
            {
                SendFileState(clientFileInfoKey, state.Value);
            }
        }

        private void ItemManagerOnItemRemoved(object sender, ItemRemovedEventArgs itemRemovedEventArgs)
        {
            var itemDto = itemRemovedEventArgs.ItemDto;

            // Items without a local path or with an Invalid local version are ignored.
            if (itemDto.PathMapping.LocalPath == null ||
                itemDto.LocalVersionBase.State == ItemVersionState.Invalid)
            {
                return;
            }

            var clientFileInfoKey = new ClientFileInfoKey(itemDto.ID, itemDto.PathMapping.LocalPath, itemDto.PathMapping.ServerPath);
            bool wasStateSent = false;

            lock (lockObject)
            {
                if (clientFileStates.ContainsKey(clientFileInfoKey))
                {
                    Logger.Debug("Item for file {0} was removed.", clientFileInfoKey.LocalPath);

                    wasStateSent = clientFileStates[clientFileInfoKey].FileStateInfo.StateWasSentToCoeditors;
                    clientFileStates.Remove(clientFileInfoKey);
                }
            }

            // A closed status is sent only when an earlier status for this file reached the bus.
            // The send goes straight to the client because the entry no longer exists for
            // SendFileState to mark.
            if (wasStateSent && messageBusClient.State == MessageBusClientState.Connected)
            {
                messageBusClient.SendClientFileStatus(new ClientFileStatusInfo(itemDto.PathMapping.ServerPath, ClientFileStatus.FileIsClosed));
            }
        }

        /// <summary>
        /// Example: a close reported at 12:00:00 and checked at 12:00:12 gives 12 s, which is at
        /// least 10 s, so true. Without a close, an editor state last set at 12:00:00 becomes
        /// deletable from 12:00:30.
        /// </summary>
        private bool ShouldDeleteFileState(ClientFileStateInfo fileState)
        {
            var timeSinceCloseNotification =
                fileState.CloseRequestFromEditorAppTime == null ? (TimeSpan?)null :
                timeService.GetCurrentTime() - fileState.CloseRequestFromEditorAppTime;

            if (timeSinceCloseNotification != null && timeSinceCloseNotification >= AfterCloseRequestTimeout)
            {
                return true;
            }

            return timeService.GetCurrentTime() - fileState.EditorFileState.Time >= IdleTimeout;
        }

        /// <summary>
        /// Groups clients by user. A user shows as Editing if any of their clients is editing, and
        /// as Viewing otherwise. RemoveCoeditorInfo drops users whose client map becomes empty, so
        /// First always finds an element.
        /// </summary>
        private IEnumerable<CoeditorInfo> GetCoeditorsToDisplay(Dictionary<Identity, Dictionary<Guid, CoeditorInfo>> source)
        {
            var coeditors = new List<CoeditorInfo>();

            foreach (var userClients in source.Values)
            {
                var userName = userClients.First().Value.UserName;

                if (userClients.Any(client => client.Value.State == CoeditorState.Editing))
                {
                    coeditors.Add(new CoeditorInfo(userName, CoeditorState.Editing));
                }
                else
                {
                    coeditors.Add(new CoeditorInfo(userName, CoeditorState.Viewing));
                }
            }

            return coeditors;
        }

        /// <summary>
        /// Applies another client's report to every tracked entry with the same server path. A
        /// report from this very client and user only updates our FirstEditDate. A closed report
        /// removes that client, and anything else adds or updates it.
        /// </summary>
        private void MessageBusClientOnClientFileStatusEventReceived(object sender, ClientFileStatusEventArgs clientFileStatusEventArgs)
        {
            var report = clientFileStatusEventArgs.ClientFileStatusReport;
            var reportServerPath = new ServerPath(report.Path);

            lock (lockObject)
            {
                foreach (var clientFileInfoKey in
                    clientFileStates.Where(x => x.Value.FileStateInfo.ItemServerPath == reportServerPath).Select(x => x.Key).ToList())
                {
                    if (currentClientID == report.ClientID &&
                        currentUserID == report.User.Identity)
                    {
                        if (clientFileStates.ContainsKey(clientFileInfoKey))
                        {
                            clientFileStates[clientFileInfoKey].FileStateInfo.FirstEditDate = report.FirstEditDate;
                        }
                    }
                    else if (report.Status == ClientFileStatus.FileIsClosed)
                    {
                        RemoveCoeditorInfo(clientFileInfoKey, report.User.Identity, report.ClientID);
                    }
                    else
                    {
                        AddOrUpdateCoeditorInfo(clientFileInfoKey,
                            report.User.Identity,
                            report.ClientID,
                            report.User.DisplayName,
                            ConvertFileChangesState(report.Status), report.FirstEditDate);
                    }
                }
            }
        }

        /// <summary>
        /// Statuses other than the four listed throw. FileIsClosed never arrives here because the
        /// caller handles it before converting.
        /// </summary>
        private CoeditorState ConvertFileChangesState(ClientFileStatus source)
        {
            switch (source)
            {
                case ClientFileStatus.FileStateOpenedButHaventSaved:
                    return CoeditorState.Viewing;

                case ClientFileStatus.FileChangesPendingUploadState:
                case ClientFileStatus.FileChangesUploadingState:
                case ClientFileStatus.FileContentVersionSynced:
                    return CoeditorState.Editing;

                case ClientFileStatus.FileIsClosed:
                    throw new ArgumentException("FileStateClosed is processed in invalid way.");

                default:
                    throw new ArgumentException("Invalid argument value");
            }
        }

        /// <summary>
        /// Expects the caller to hold the lock and the key to exist. A repeated report from the
        /// same client overwrites its previous entry.
        /// </summary>
        private void AddOrUpdateCoeditorInfo(ClientFileInfoKey key, Identity userIdentity, Guid clientID, string displayName,
            CoeditorState state, DateTime? firstEditDate)
        {
            var coeditors = clientFileStates[key].FileStateInfo.Coeditors;

            if (!coeditors.ContainsKey(userIdentity))
            {
                coeditors.Add(userIdentity, new Dictionary<Guid, CoeditorInfo>());
            }

            coeditors[userIdentity][clientID] = new CoeditorInfo(displayName, state, firstEditDate);
        }

        /// <summary>
        /// Removing a user's last client also removes the user, so no empty client maps remain.
        /// </summary>
        private void RemoveCoeditorInfo(ClientFileInfoKey key, Identity userIdentity, Guid clientID)
        {
            if (clientFileStates[key].FileStateInfo.Coeditors.ContainsKey(userIdentity))
            {
                clientFileStates[key].FileStateInfo.Coeditors[userIdentity].Remove(clientID);

                if (clientFileStates[key].FileStateInfo.Coeditors[userIdentity].Count == 0)
                {
                    clientFileStates[key].FileStateInfo.Coeditors.Remove(userIdentity);
                }
            }
        }

        private ClientFileInfoKey GetClientFileInfoKey(FileDto fileDto)
        {
            return new ClientFileInfoKey(
                fileDto.ID,
                fileDto.PathMapping.LocalPath,
                fileDto.PathMapping.ServerPath);
        }

        /// <summary>
        /// Records the upload status that then blocks editor-driven broadcasts. Any other item
        /// state returns null and leaves the status unchanged.
        /// </summary>
        private ClientFileStatus? ProcessUploadItemStatesEvent(ItemState currentItemState, ClientFileStateInfo clientFileStateInfo)
        {
            if (currentItemState == ItemState.PendingUpload)
            {
                clientFileStateInfo.ItemManagerFileState.Status = ItemManagerClientFileStatus.PendingUpload;
                return ClientFileStatus.FileChangesPendingUploadState;
            }

            if (currentItemState == ItemState.Uploading)
            {
                clientFileStateInfo.ItemManagerFileState.Status = ItemManagerClientFileStatus.Uploading;
                return ClientFileStatus.FileChangesUploadingState;
            }

            return null;
        }

        /// <summary>
        /// Called under the lock. If the editor already closed the file, the entry ends and the
        /// closed status is returned. Otherwise the upload status is cleared, which lets editor
        /// changes be sent again and lets the timeout task remove the entry.
        /// </summary>
        private ClientFileStatus? ProcessFileItemWasSyncedEvent(ClientFileInfoKey key, out bool wasRemoved)
        {
            var statusBasedOnEditorState = clientFileStates[key].FileStateInfo.EditorFileState.State.ToClientFileStatus();

            if (statusBasedOnEditorState == ClientFileStatus.FileIsClosed)
            {
                clientFileStates.Remove(key);
                wasRemoved = true;
                return statusBasedOnEditorState;
            }
            else
            {
                clientFileStates[key].FileStateInfo.ItemManagerFileState.Status = null;
                wasRemoved = false;
                return statusBasedOnEditorState;
            }
        }

        /// <summary>
        /// Sends made while disconnected are dropped, so every entry's status is resent after a
        /// reconnect. Item lookups run on a copy outside the lock, and entries whose item no longer
        /// exists are removed.
        /// </summary>
        private void OnMessageBusConnected(object sender, EventArgs args)
        {
            var filesStates = new Dictionary<ClientFileInfoKey, ClientFileInfo>();

            lock (lockObject)
            {
                filesStates = new Dictionary<ClientFileInfoKey, ClientFileInfo>(clientFileStates);
            }

            foreach (var fileState in filesStates)
            {
                ClientFileStatus? message = null;

                if (ItemExistsForFile(fileState.Key))
                {
                    message = ClientFileInfoHelper.GetStateToSend(fileState.Value.FileStateInfo);
                }
                else
                {
                    lock (lockObject)
                    {
                        clientFileStates.Remove(fileState.Key);
                    }
                }

                if (message.HasValue)
                {
                    SendFileState(fileState.Key, message.Value);
                }
            }
        }

        private bool ItemExistsForFile(ClientFileInfoKey key)
        {
            return itemManager.FindItem(key.ID) != null;
        }

        /// <summary>
        /// Drops the message when the bus is not connected, logging at most once every 5 seconds.
        /// Otherwise it marks the entry as sent, which ItemManagerOnItemRemoved relies on.
        /// </summary>
        private void SendFileState(ClientFileInfoKey key, ClientFileStatus state)
        {
            if (messageBusClient.State != MessageBusClientState.Connected)
            {
                Logger.LogOnceEvery(TimeSpan.FromSeconds(5), LogLevel.Debug, "Unable to send client file state info as messagebus is disconnected");
                return;
            }

            lock (lockObject)
            {
                if (clientFileStates.ContainsKey(key))
                {
                    clientFileStates[key].FileStateInfo.StateWasSentToCoeditors = true;
                }
            }

            messageBusClient.SendClientFileStatus(new ClientFileStatusInfo(key.ServerPath, state));
        }

        /// <summary>
        /// Returns null when the path has no mapped item. It does not check the item's type or
        /// version state.
        /// </summary>
        private ClientFileInfoKey GetKeyForExistingMappedItem(LocalPath localPath)
        {
            var itemDto = itemManager.FindMappedItem(new LocalItemKey(localPath, FileSystemEntryType.File));

            //to send the state change we need to have server item
            if (itemDto == null)
            {
                return null;
            }

            return new ClientFileInfoKey(itemDto.ID, itemDto.PathMapping.LocalPath, itemDto.PathMapping.ServerPath);
        }

        /// <summary>
        /// Exceptions are logged and turned into an empty result, so callers that hold the lock
        /// never fail here.
        /// </summary>
        private ClientFileVersionsInfo GetClientFileVersions(ClientFileInfoKey key)
        {
            try
            {
                return fileManager.GetFileVersions(key.ServerPath);
            }
            catch (Exception exception)
            {
                Logger.Warn(exception, "Failed to get file versions for {0}", key.LocalPath);
                return ClientFileVersionsInfo.Empty();
            }
        }

        /// <summary>
        /// The scheduled unit of work. Each run triggers one timeout sweep on the owning manager.
        /// </summary>
        private class CheckClosedFilesTask : Task
        {
            private static readonly Logger ClassLogger = LogManager.GetCurrentClassLogger();
            private readonly ClientFileInfoManager clientFileStateManager;

            public CheckClosedFilesTask(ClientFileInfoManager clientFileStateManager)
                : base(ClassLogger)
            {
                this.clientFileStateManager = clientFileStateManager;
            }

            protected override void DoWork()
            {
                clientFileStateManager.RemoveFileStatesAfterTimeout();
            }
        }
    }
}
