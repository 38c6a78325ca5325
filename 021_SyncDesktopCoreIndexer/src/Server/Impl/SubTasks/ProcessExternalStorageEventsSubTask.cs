/*
 * Polls the server for storage changes and applies them to the local index in one indexing pass.
 * Each run first builds the list of indexed file spaces with their known revisions. It then asks
 * ready event sources in order until one answers, and applies the answer in a fixed order: client
 * commands, per-file-space events under the item manager's write lock, organization events,
 * command revisions and policy events. When a consistency check is due, it queries every ready
 * source, logs any mismatch between their answers, and uses the last answer received. The set of
 * indexed file-space paths is rebuilt at the start of each run and shared by the command and event
 * handlers, which shrink it as link deletions arrive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Sync.Common.Contracts;
using Sync.Common.Entities.Events.ClientCommands;
using Sync.Common.Entities.Events.FileSpace;
using Sync.Common.Entities.Events.OrganizationEvents;
using Sync.Common.Entities.Events.PolicyEvents;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Utils;
using Sync.Common.Utils.Extensions;
using Sync.Desktop.Core.Contacts;
using Sync.Desktop.Core.Indexer.Server.Impl.EventSources;
using Sync.Desktop.Core.Items;
using Sync.Desktop.Core.Items.Dto;
using Sync.Desktop.Core.Items.Queries;
using Sync.Desktop.Core.Policies;
using Sync.Server.WebServices.StorageService.Client.Common.Exceptions;
using Sync.Server.WebServices.StorageService.Client.StorageService;
using NLog;

namespace Sync.Desktop.Core.Indexer.Server.Impl.SubTasks
{
    public class ProcessExternalStorageEventsSubTask : BaseIndexingSubTask
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// The first run only schedules a check, so the first comparison happens on a run more than
        /// this interval after the first run.
        /// </summary>
        private static readonly TimeSpan ConsistencyCheckInterval = TimeSpan.FromMinutes(15);

        private readonly IStorageEventProcessor eventProcessor;
        /// <summary>
        /// Tried in array order. Without a due consistency check, only the first one that is ready
        /// and answers is used.
        /// </summary>
        private readonly IEventSource[] eventSources;
        private readonly IOrganizationManager organizationManager;
        private readonly IPolicyManager policyManager;

        /// <summary>
        /// Paths of the file spaces requested in the current run. GetFileSpaceRevisions resets it,
        /// reindex commands and the per-file-space filter read it, and link deletions remove
        /// entries from it.
        /// </summary>
        private HashSet<ServerPath> indexedFileSpaces;
        /// <summary>
        /// Null until the first run, then holds the time after which the next consistency check is
        /// due.
        /// </summary>
        private TimeSpan? nextConsistencyCheckTime;

        public ProcessExternalStorageEventsSubTask(ServerIndexingContext context, IStorageEventProcessor eventProcessor,
            IEventSource[] eventSources, IOrganizationManager organizationManager, IPolicyManager policyManager)
            : base(context)
        {
            Guard.NotNull(eventProcessor, "eventProcessor");
            Guard.NotNull(eventSources, "eventSources");
            Guard.NotNull(organizationManager, "organizationManager");
            Guard.NotNull(policyManager, "policyManager");

            this.eventProcessor = eventProcessor;
            this.eventSources = eventSources;
            this.organizationManager = organizationManager;
            this.policyManager = policyManager;
        }

        /// <summary>
        /// Returns false when the current user's file space is not indexed, when no source produced
        /// a response, or when any file space's events failed. Reset and wipe commands end the run
        /// with an exception instead.
        /// </summary>
        public override bool Run(CancellationToken cancellationToken)
        {
            return ProcessEvents(cancellationToken);
        }

        /// <summary>
        /// Uses the first entry as the reference and compares every other response to it. File
        /// spaces are matched by path, only those present in the reference are examined, and
        /// mismatches are only logged.
        /// </summary>
        private static void CheckEventsResponseConsistency(Dictionary<IEventSource, ServerEventsResponse> allResponses)
        {
            // With zero or one response there is nothing to compare, for instance when only one
            // source was ready.
            if (allResponses.Count < 2)
            {
                Logger.Debug("Got only {0} event response. Consistency check cannot be performed at this time.", allResponses.Count);

                return;
            }

            var chestKeyValuePair = allResponses.First();
            foreach (var keyValuePair in allResponses.Skip(1))
            {
                foreach (var firstFileSpaceEvents in chestKeyValuePair.Value.FileSpaceEvents)
                {
                    var checkedFileSpaceEvents =
                        keyValuePair.Value.FileSpaceEvents.FirstOrDefault(
                            f => f.Path == firstFileSpaceEvents.Path);

                    if (checkedFileSpaceEvents == null)
                    {
                        Logger.Error("FileSpace events not present in source '{0}'. FileSpace: '{1}'.", keyValuePair.Key.GetType().Name, firstFileSpaceEvents.Path);

                        continue;
                    }

                    // A null event list on either side skips the count comparison for that file
                    // space.
                    if (firstFileSpaceEvents.Events != null && checkedFileSpaceEvents.Events != null
                        && firstFileSpaceEvents.Events.Length != checkedFileSpaceEvents.Events.Length)
                    {
                        string lastEventTimeDiff = string.Empty;
                        int diffSeconds = 0;

                        if (firstFileSpaceEvents.Events.Length != 0 && checkedFileSpaceEvents.Events.Length != 0)
                        {
                            var lastEventDate = firstFileSpaceEvents.Events.Last().Date;
                            var checkedLastEventDate = checkedFileSpaceEvents.Events.Last().Date;

                            if (lastEventDate.HasValue && checkedLastEventDate.HasValue)
                            {
                                // The {7} placeholder is appended only when both last events carry
                                // a date, while diffSeconds is always passed as the eighth
                                // argument. Example: last events at 10:00:05 and 10:00:00 give 5
                                // seconds, whichever side is later.
                                lastEventTimeDiff = " Last events time difference: {7}s.";
                                diffSeconds = (int) Math.Abs((lastEventDate.Value - checkedLastEventDate.Value).TotalSeconds);
                            }
                        }

                        Logger.Error("Event count mismatch from different sources. FileSpace: '{0}'. {1}: {2} events, {3} revision. " +
                            "{4}: {5} events, {6} revision." + lastEventTimeDiff,
                            firstFileSpaceEvents.Path, chestKeyValuePair.Key.GetType().Name, firstFileSpaceEvents.Events.Length, firstFileSpaceEvents.Revision,
                            keyValuePair.Key.GetType().Name, checkedFileSpaceEvents.Events.Length, checkedFileSpaceEvents.Revision, diffSeconds);
                    }
                }

                if (chestKeyValuePair.Value.OrganizationEvents.Length != keyValuePair.Value.OrganizationEvents.Length)
                {
                    Logger.Error("Organization event count mismatch {0}: {1} events. {2}: {3} events.",
                        chestKeyValuePair.Key.GetType().Name, chestKeyValuePair.Value.OrganizationEvents.Length,
                        keyValuePair.Key.GetType().Name, keyValuePair.Value.OrganizationEvents.Length);
                }
            }
        }

        private bool ProcessEvents(CancellationToken cancellationToken)
        {
            // Also rebuilds indexedFileSpaces, which ProcessCommand and ProcessEventsByFileSpace
            // read later in this run.
            var fileSpaceRevisions = GetFileSpaceRevisions();
            var currentUserFileSpacePath = Context.ItemManager.GetCurrentUserFileSpace().PathMapping.ServerPath;
            // No request is sent without the current user's file space, since
            // ProcessEventsByFileSpace looks up that space's entry with First.
            if (fileSpaceRevisions.All(f => f.Path != currentUserFileSpacePath))
            {
                return false;
            }

            var consistencyCheckNeeded = IsConsistencyCheckNeeded();
            // Allocated only when a check is due; otherwise it stays null and is never touched.
            Dictionary<IEventSource, ServerEventsResponse> allResponses = null;
            if (consistencyCheckNeeded)
            {
                allResponses = new Dictionary<IEventSource, ServerEventsResponse>();
            }

            // Keeps the last successful response. In check mode this is the answer from the last
            // ready source that succeeded, and it is the one applied below.
            ServerEventsResponse response = null;
            for (int i = 0; i < eventSources.Length; i++)
            {
                var eventSource = eventSources[i];
                if (eventSource.IsReady)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    try
                    {
                        response = eventSource.GetEvents(fileSpaceRevisions, organizationManager.OrganizationRevision, policyManager.AdminPolicyRevision);
                        if (consistencyCheckNeeded)
                        {
                            allResponses.Add(eventSource, response);
                        }
                        else
                        {
                            // Normal mode stops at the first answer, so later sources serve only
                            // as fallbacks.
                            break;
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.Trace(e, "Got exception from event source");
                        // Rethrows only when the failing source is last in the array and no
                        // earlier source answered. If the last source is merely not ready, the
                        // loop ends with no response and the run returns false.
                        if (i == eventSources.Length - 1 && response == null)
                        {
                            throw;
                        }
                        continue;
                    }
                }
            }

            if (consistencyCheckNeeded)
            {
                CheckEventsResponseConsistency(allResponses);
            }

            if (response == null)
            {
                return false;
            }

            cancellationToken.ThrowIfCancellationRequested();
            // Commands run first, so reset and wipe exceptions abort before any file-space event
            // is applied. Reindex commands see the freshly built indexedFileSpaces.
            response.ClientCommands.ForEach(ProcessCommand);

            var allEventsProcessingSuccessful = ProcessEventsByFileSpace(response.FileSpaceEvents, fileSpaceRevisions);

            response.OrganizationEvents.ForEach(ProcessOrganizationEvent);
            // Runs after the file-space events have already written the current user's revision;
            // UpdateRevisionsAfterCommandProcessing tolerates the resulting revision conflicts.
            response.ClientCommands.ForEach(UpdateRevisionsAfterCommandProcessing);
            response.PolicyEvents.ForEach(ProcessPolicyEvent);

            return allEventsProcessingSuccessful;
        }

        private bool IsConsistencyCheckNeeded()
        {
            // Example: a first call at 0:00 schedules 0:15 and returns false, and a call at 0:16
            // returns true and schedules 0:31. The comparison is strict, so a call exactly at the
            // scheduled time returns false.
            var currentTime = Context.TimeService.GetCurrentTime();

            if (!nextConsistencyCheckTime.HasValue)
            {
                nextConsistencyCheckTime = currentTime.Add(ConsistencyCheckInterval);

                return false;
            }

            if (currentTime > nextConsistencyCheckTime)
            {
                nextConsistencyCheckTime = currentTime.Add(ConsistencyCheckInterval);

                return true;
            }

            return false;
        }

        private void ProcessOrganizationEvent(OrganizationEvent organizationEvent)
        {
            // Dispatches to the typed overloads below. Any other organization event type only has
            // its revision passed on.
            organizationEvent.OnType()
                .Case<ContactAddedOrUpdatedEvent>(ProcessOrganizationEvent)
                .Case<ContactDeletedEvent>(ProcessOrganizationEvent)
                .Otherwise(() => ProcessUnknownOrganizationEvent(organizationEvent));
        }

        private void ProcessPolicyEvent(PolicyEvent policyEvent)
        {
            policyManager.SetAdminPolicyAndApplyNonConfirmableRules(policyEvent.Policy, policyEvent.Revision);
        }

        private void ProcessOrganizationEvent(ContactAddedOrUpdatedEvent source)
        {
            var contactInfo = source.ContactInfo;
            organizationManager.AddOrUpdateContactInfo(contactInfo, source.Revision);
        }

        private void ProcessUnknownOrganizationEvent(OrganizationEvent source)
        {
            // No contact data changes for unrecognized event types; only the event's revision goes
            // to the manager.
            organizationManager.IncrementOrganizationRevision(source.Revision);
        }

        private void ProcessOrganizationEvent(ContactDeletedEvent source)
        {
            organizationManager.RemoveContact(source.Identity.GuidValue, source.Revision);
        }

        private FileSpaceRevision[] GetFileSpaceRevisions()
        {
            // Requests only file spaces whose server version is available and that have a server
            // revision, which the later FileSpaceServerRevision.Value read relies on.
            var commonOperationalItemQuery = ItemQueries.Create<IFileSpace>().Where(f => f.ServerVersion.State == ItemVersionState.Available && f.HasServerRevision).Build();

            var indexedFileSpaces = Context.ItemManager.FindFileSpaces(commonOperationalItemQuery)
                .Where(f => !Context.ShouldReindexFolder(f.PathMapping.ServerPath))
                .ToArray();
            this.indexedFileSpaces = new HashSet<ServerPath>(indexedFileSpaces.Select(folder => folder.PathMapping.ServerPath));

            var currentUserFileSpace = Context.ItemManager.GetCurrentUserFileSpace();

            return indexedFileSpaces
                .Select(f =>
                {
                    ServerPath path = f.PathMapping.ServerPath;
                    long revision = f.FileSpaceServerRevision.Value;
                    // Only the current user's file space sends a list of excluded top-level folder
                    // names; every other file space sends null.
                    List<string> excludedFolders = f.FileSpaceID == currentUserFileSpace.ID
                        ? new List<string>
                        {
                            TopLevelFoldersName.Bin.GetStringValue(),
                            TopLevelFoldersName.Cache.GetStringValue(),
                            TopLevelFoldersName.Conflicts.GetStringValue(),
                            TopLevelFoldersName.Mine.GetStringValue(),
                            TopLevelFoldersName.Misc.GetStringValue(),
                            TopLevelFoldersName.Received.GetStringValue(),
                            TopLevelFoldersName.MyFirstFolder.GetStringValue()
                        }
                        : null;
                    return new FileSpaceRevision(path, revision, excludedFolders);
                })
                .ToArray();
        }

        private bool ProcessEventsByFileSpace(FileSpaceEvents[] eventsByFileSpace, FileSpaceRevision[] requestedFileSpaceRevisions)
        {
            // Counts as having events when any returned list is non-empty or any returned revision
            // exceeds the requested one. For example, requested 40 and returned 42 with no events
            // still needs the new revision stored.
            var hasEvents = eventsByFileSpace
                .Where(f => f.Events != null)
                .SelectMany(f => f.Events).Any() || eventsByFileSpace.Any(fse =>
                    requestedFileSpaceRevisions.Any(fsr => fsr.Path == fse.Path && fsr.Revision < fse.Revision));
            var hasFileSpaceWithErrors = eventsByFileSpace.Any(f => f.Error != null);

            if (!hasEvents && !hasFileSpaceWithErrors)
            {
                return true; //if empty response don't start locking
            }

            var allEventProcessingSucceeded = true;
            var currentUserFileSpace = Context.ItemManager.GetCurrentUserFileSpace();
            // All file-space writes for this response happen under a single write lock on the item
            // manager.
            using (Context.ItemManager.AcquireLock(Common.Threading.LockMode.Write))
            {
                var currentUserFileSpaceEvents =
                        eventsByFileSpace.First(f => f.Path == currentUserFileSpace.PathMapping.ServerPath);
                // The current user's space is processed first and without its requested revision,
                // so a revision-only bump is not stored for it here.
                if (!ProcessFileSpaceEvents(currentUserFileSpaceEvents))
                {
                    Logger.Debug("Failed to process current user filespace events, other events will not be processed.");
                    // Returning here leaves the using block, which disposes the lock before the
                    // other file spaces are touched.
                    return false;
                }

                foreach (var fileSpaceEvents in eventsByFileSpace)
                {
                    var fileSpacePath = fileSpaceEvents.Path;
                    // Other spaces are processed only while still in indexedFileSpaces, which link
                    // deletions earlier in this loop may have removed.
                    if (fileSpacePath != currentUserFileSpace.PathMapping.ServerPath && indexedFileSpaces.Contains(fileSpacePath))
                    {
                        // The &= operator does not short-circuit, so a failure in one file space
                        // still lets the rest be processed while the method reports false.
                        allEventProcessingSucceeded &= ProcessFileSpaceEvents(fileSpaceEvents, requestedFileSpaceRevisions.SingleOrDefault(fsr => fsr.Path == fileSpacePath));
                    }
                }
            }

            return allEventProcessingSucceeded;
        }

        private bool ProcessFileSpaceEvents(FileSpaceEvents fileSpaceEvents, FileSpaceRevision requestedFileSpaceRevision = null)
        {
            var fileSpacePath = fileSpaceEvents.Path;
            // An error ends processing of this file space with false, and no events in the same
            // entry are applied.
            if (fileSpaceEvents.Error.HasValue)
            {
                HandleEventRetrievalError(fileSpaceEvents.Error.Value, fileSpacePath);

                return false;
            }

            var events = fileSpaceEvents.Events;
            if (!events.Any())
            {
                // With no events, the stored revision is raised only when a requested revision was
                // supplied and the server reports a higher one.
                if (requestedFileSpaceRevision != null && requestedFileSpaceRevision.Revision < fileSpaceEvents.Revision)
                {
                    Context.ItemManager.SetServerFileSpaceRevision(fileSpacePath, fileSpaceEvents.Revision);
                }
            }

            foreach (var serverFileSpaceEvent in events)
            {
                eventProcessor.ProcessEvent(serverFileSpaceEvent, fileSpacePath);

                serverFileSpaceEvent.OnType()
                    .Case<LinkEvent>(ev =>
                        {
                            if (ev.Action == ServerEventAction.Deleted)
                            {
                                // Removing the target path makes later entries for that file space
                                // in this response get skipped by ProcessEventsByFileSpace.
                                indexedFileSpaces.Remove(ev.TargetPath);
                            }
                        })
                    ;
            }

            return true;
        }

        private void HandleEventRetrievalError(EventRetrievalError error, ServerPath fileSpacePath)
        {
            // Only EventsNotAvailable forces a full reindex of the file space. The other cases are
            // just logged, and the caller still returns false.
            switch (error)
            {
                case EventRetrievalError.EventsNotAvailable:
                    Logger.Info("Received EventsNotAvailable error for file space '{0}'.", fileSpacePath);
                    Context.ForceFullReindexing(fileSpacePath);
                    break;
                case EventRetrievalError.DoesNotExist:
                    Logger.Info("File space '{0}' is no longer available or did not exist.", fileSpacePath);
                    break;
                default:
                    Logger.Error("Unexpected error was returned for file space '{0}'.", fileSpacePath);
                    break;
            }
        }

        private void ProcessCommand(ClientCommand command)
        {
            Logger.Debug("Processing command: {0}", command);

            // Reset and wipe throw out of ProcessEvents, and the remaining known commands delegate
            // to the context or the managers.
            command.OnType()
                .Case<ResetClientCommand>(c => { throw new ClientResetException(); })
                .Case<ReindexClientCommand>(c =>
                {
                    Logger.Debug("Reindexing requested for '{0}'.", c.UserIdentity);
                    foreach (var serverPath in indexedFileSpaces)
                    {
                        // Selects each indexed file space whose identity equals the command's user
                        // identity.
                        if (serverPath.Identity == c.UserIdentity)
                        {
                            Logger.Debug("Scheduling reindexing for '{0}'.", serverPath);
                            Context.ForceFullReindexing(serverPath);
                        }
                    }
                    Logger.Debug("Reindexing contact list");
                    organizationManager.ReindexContacts();
                })
                .Case<WipeClientCommand>(c => { throw new WipeRequestedException(); })
                .Case<CreateDiagnosticReportCommand>(c => { Context.ClientCommandProcessor.TrySendServerRequestedDiagnosticReport(); })
                .Case<ReuploadFileCommand>(c => { Context.ClientCommandProcessor.TryReuploadFile(c.FilePath); })
                .Case<ReapplyAdminPolicyCommand>(c => { policyManager.ReApplyAdminPolicy(); })
                .Otherwise(() => { Logger.Warn("Unknown command received"); });
        }

        private void UpdateRevisionsAfterCommandProcessing(ClientCommand command)
        {
            // Only revisioned commands carry a revision to store; all other commands are ignored
            // here.
            var revisionedCommand = command as RevisionedClientCommand;
            if (revisionedCommand != null)
            {
                try
                {
                    var currentUserFileSpace = Context.ItemManager.GetCurrentUserFileSpace();
                    Logger.Debug("Updating revision to {0} after processing command {1}", revisionedCommand.Revision, command.CommandType);
                    // Writes the command's revision to the current user's file space, not to any
                    // other file space.
                    Context.ItemManager.SetServerFileSpaceRevision(currentUserFileSpace.PathMapping.ServerPath,
                        revisionedCommand.Revision);
                }
                catch (RevisionException e)
                {
                    //this exception is expected (most likely) other events in this batch already updated revision to higher value
                    Logger.Trace(e,"An error occurred while updating revision. Other events might have updated revision to higher value");
                }
            }
        }
    }
}
