/*
 * Buffers events pushed by a message bus client and hands them out on request through GetEvents.
 * Bus handlers append file-space, client-command, organization and policy events under one lock.
 * GetEvents takes the same lock, brings the subscriptions in line with the requested file spaces,
 * returns only events newer than the caller's revisions, then clears the buffers. Organization and
 * policy subscriptions are made lazily on the first GetEvents. After a reconnect, the Connected
 * handler resubscribes from the recorded revisions, but only while some file space is tracked.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using NLog;
using Sync.Common.Contracts;
using Sync.Common.Entities.Events;
using Sync.Common.Entities.Events.ClientCommands;
using Sync.Common.Entities.Events.FileSpace;
using Sync.Common.Entities.Events.OrganizationEvents;
using Sync.Common.Entities.Events.PolicyEvents;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Utils;
using Sync.Common.Utils.Extensions;
using Sync.Desktop.Core.Diagnostics;
using Sync.Server.WebServices.StorageService.Client.MessageBus;
using Sync.Server.WebServices.StorageService.Client.StorageService;

namespace Sync.Desktop.Core.Indexer.Server.Impl.EventSources
{
    public class MessageBusEventSource : IEventSource, IDiagnosticStateProvider
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly IMessageBusClient messageBus;
        private readonly ServerPath currentUserFileSpaceServerPath;

        /// <summary>
        /// Guards every collection and flag below, so bus handlers, GetEvents and CreateStateReport
        /// never see them half-updated.
        /// </summary>
        private readonly object syncRoot = new object();
        /// <summary>
        /// Keyed by file-space root path. An entry exists only for file spaces added by
        /// UpdateFileSpacesSubscriptions. It is removed when the caller stops requesting that path
        /// or its link is deleted.
        /// </summary>
        private readonly Dictionary<ServerPath, FileSpaceRecord> trackedFileSpaces = new Dictionary<ServerPath, FileSpaceRecord>();
        private readonly List<ClientCommand> clientCommands = new List<ClientCommand>();
        private readonly List<OrganizationEvent> organizationEvents = new List<OrganizationEvent>();
        private readonly List<PolicyEvent> policyEvents = new List<PolicyEvent>();

        /// <summary>
        /// Per-file-space buffer. KnownRevision is the highest revision accepted into ServerEvents
        /// or reported by the caller. ReturnedRevision is the highest revision already handed out
        /// by GetEvents.
        /// </summary>
        private class FileSpaceRecord
        {
            public FileSpaceRecord(long knownRevision, IEnumerable<string> folderFilter)
            {
                ServerEvents = new List<ServerFileSpaceEvent>();
                KnownRevision = knownRevision;
                // Snapshots the filter into an array, so later changes to the caller's sequence do
                // not affect the stored filter; null stays null.
                FolderFilter = folderFilter?.ToArray();
            }

            public List<ServerFileSpaceEvent> ServerEvents { get; private set; }
            public long KnownRevision { get; set; }
            public long ReturnedRevision { get; set; }
            public IEnumerable<string> FolderFilter { get; private set; }
        }

        public MessageBusEventSource(IMessageBusClient messageBus, ServerPath currentUserFileSpaceServerPath)
        {
            Guard.NotNull(messageBus, "messageBus");
            Guard.NotNull(currentUserFileSpaceServerPath, "currentUserFileSpaceServerPath");

            this.messageBus = messageBus;
            this.currentUserFileSpaceServerPath = currentUserFileSpaceServerPath;

            // Handlers are attached here and detached in Dispose. File-space events arriving
            // before the first GetEvents match no record and are logged as unrequested.
            messageBus.FileSpaceEventReceived += MessageBusOnFileSpaceEventReceived;
            messageBus.ClientCommandReceived += MessageBusOnClientCommandReceived;
            messageBus.OrganizationEventRecieved += MessageBusOnOrganizationEventRecieved;
            messageBus.PolicyEventRecieved += MessageBusOnPolicyEventRecieved;
            messageBus.Connected += MessageBusOnConnected;
        }

        /// <summary>
        /// Always ready, because events are pushed rather than polled; GetEvents still throws while
        /// the bus is disconnected.
        /// </summary>
        public bool IsReady
        {
            get { return true; }
        }

        public ServerEventsResponse GetEvents(FileSpaceRevision[] fileSpaceRevisions, long organizationRevision, long policyRevision)
        {
            Guard.NotNull(fileSpaceRevisions, "fileSpaceRevisions");

            // Refuses to answer while disconnected, since buffered events could be incomplete; the
            // caller sees a CommunicationException.
            if (messageBus.State != MessageBusClientState.Connected)
            {
                throw new CommunicationException("Message bus is not connected. Current state: " + messageBus.State);
            }

            lock (syncRoot)
            {
                // Must run first: it guarantees a record for every requested path, which the
                // dictionary indexer below relies on.
                UpdateFileSpacesSubscriptions(fileSpaceRevisions);
                EnsureSubscribedToOrganizationEvents(organizationRevision);
                EnsureSubscribedToPolicyEvents(policyRevision);

                var result = new ServerEventsResponse(
                    fileSpaceRevisions.Select(fsr =>
                    {
                        var fsRecord = trackedFileSpaces[fsr.Path];
                        // Events up to ReturnedRevision were already cleared. If 42 was returned
                        // and the caller now asks from 40, events 41–42 cannot be rebuilt, so an
                        // error result is returned and this record's buffer is kept.
                        if (fsRecord.ReturnedRevision > fsr.Revision)
                        {
                            Logger.Error("Requested events cannot be returned. ReturnedRevision:'{0}', RequestedRevision:'{1}', Path:'{2}'", fsRecord.ReturnedRevision, fsr.Revision, fsr.Path);

                            return new FileSpaceEvents(fsr.Path, EventRetrievalError.TooManyEvents);
                        }
                        // Appended revisions strictly increase, so the last element is the highest
                        // one returned.
                        var fileSpaceEvents = fsRecord.ServerEvents.Where(e => e.Revision > fsr.Revision).ToArray();
                        var lastEvent = fileSpaceEvents.LastOrDefault();
                        if (lastEvent != null)
                        {
                            fsRecord.ReturnedRevision = lastEvent.Revision;
                        }

                        // Clears everything, including events at or below the requested revision,
                        // which the caller already has.
                        fsRecord.ServerEvents.Clear();
                        // KnownRevision is returned even when no events match, so the caller
                        // learns the revision it is now up to date with.
                        return new FileSpaceEvents(fsr.Path, fsRecord.KnownRevision, fileSpaceEvents);
                    }).ToArray(),
                    FilterClientCommandsByFilespaceRevision(clientCommands, fileSpaceRevisions).ToArray(),
                    organizationEvents.Where(e => e.Revision > organizationRevision).ToArray(),
                    policyEvents.Where(e => e.Revision > policyRevision).ToArray());

                // Kept for MessageBusOnConnected, which resubscribes from these revisions after a
                // reconnect.
                lastOrganizationRevision = organizationRevision;
                lastPolicyRevision = policyRevision;

                // Items at or below the caller's revisions were filtered out above; clearing
                // discards them rather than keeping them for later calls.
                clientCommands.Clear();
                organizationEvents.Clear();
                policyEvents.Clear();

                return result;
            }
        }

        /// <summary>
        /// Only detaches the handlers; no unsubscribe call is made on the bus.
        /// </summary>
        public void Dispose()
        {
            messageBus.FileSpaceEventReceived -= MessageBusOnFileSpaceEventReceived;
            messageBus.ClientCommandReceived -= MessageBusOnClientCommandReceived;
            messageBus.OrganizationEventRecieved -= MessageBusOnOrganizationEventRecieved;
            messageBus.PolicyEventRecieved -= MessageBusOnPolicyEventRecieved;
            messageBus.Connected -= MessageBusOnConnected;
        }

        public void CreateStateReport(TextWriter textWriter)
        {
            lock (syncRoot)
            {
                // Leaves members of Path or Identity types out of the report.
                Predicate<Type> filterTypes = type =>
                    !typeof(Sync.Common.Entities.FileSystem.Path).IsAssignableFrom(type) &&
                    !typeof(Sync.Common.Entities.Identities.Identity).IsAssignableFrom(type);

                textWriter.WriteLine("Client commands:");
                TextSerializer.SerializeTo(textWriter, clientCommands, null, filterTypes);

                textWriter.WriteLine("FileSpace event queue:");
                TextSerializer.SerializeTo(textWriter, trackedFileSpaces, null, filterTypes);

                textWriter.WriteLine("Organization event queue:");
                TextSerializer.SerializeTo(textWriter, organizationEvents, null, filterTypes);
            }
        }

        /// <summary>
        /// Drops events at or below KnownRevision and raises it on each append. With KnownRevision
        /// 10, event 10 is skipped and event 12 is added, making it 12. A later event 11 is then
        /// skipped.
        /// </summary>
        private static void AddEventToRecordIfNeeded(FileSpaceRecord fileSpaceRecord, ServerFileSpaceEvent serverEvent, ServerPath fileSpace)
        {
            if (fileSpaceRecord.KnownRevision >= serverEvent.Revision)
            {
                Logger.Debug("Skipping event with known revision. FileSpace:'{0}' .Event: '{1}'", fileSpace, serverEvent);
                return;
            }
            fileSpaceRecord.ServerEvents.Add(serverEvent);
            fileSpaceRecord.KnownRevision = serverEvent.Revision;
        }

        private void MessageBusOnFileSpaceEventReceived(object sender, FileSpaceEventArgs fileSpaceEventArgs)
        {
            lock (syncRoot)
            {
                var serverEvent = fileSpaceEventArgs.ServerEvent;

                // A share granted to the current user's identity goes only into the user's own
                // file space, when tracked, and skips path matching.
                var shareEvent = serverEvent as ShareEvent;
                if (shareEvent != null && trackedFileSpaces.ContainsKey(currentUserFileSpaceServerPath))
                {
                    if (currentUserFileSpaceServerPath.Identity == shareEvent.GranteeIdentity)
                    {
                        AddEventToRecordIfNeeded(trackedFileSpaces[currentUserFileSpaceServerPath], shareEvent, currentUserFileSpaceServerPath);
                        return;
                    }
                }

                var isReceived = false;
                IEnumerable<KeyValuePair<ServerPath, FileSpaceRecord>> affectedFileSpaces;
                // A move is delivered to every file space containing either the new or the old
                // path, so both source and destination see it.
                if (serverEvent is MoveEvent)
                {
                    var moveEvent = serverEvent as MoveEvent;
                    affectedFileSpaces = trackedFileSpaces.Where(kvp => moveEvent.Path.IsDescendantOrEqual(kvp.Key) || moveEvent.OldPath.IsDescendantOrEqual(kvp.Key));
                } else
                {
                    affectedFileSpaces = trackedFileSpaces.Where(kvp => serverEvent.Path.IsDescendantOrEqual(kvp.Key));
                }

                // With nested tracked file spaces, one event can go into several records.
                // isReceived is set even when the record skips it as already known.
                foreach (var fileSpaceRecord in affectedFileSpaces)
                {
                    AddEventToRecordIfNeeded(fileSpaceRecord.Value, serverEvent, fileSpaceRecord.Key);

                    isReceived = true;

                    // Warning only; nothing is dropped, and LogOnceEvery limits the message to
                    // once per five minutes.
                    if (fileSpaceRecord.Value.ServerEvents.Count > 1000)
                    {
                        Logger.LogOnceEvery(TimeSpan.FromMinutes(5), LogLevel.Error, "Event queue for FileSpace '{0}' has {1} events", fileSpaceRecord.Key, fileSpaceRecord.Value.ServerEvents.Count);
                    }
                }

                if (!isReceived)
                {
                    Logger.Error("Received unrequested event '{0}'.", serverEvent);
                }

                // Runs after recording, so the deletion event is still delivered before the target
                // file space's record and its buffered events are dropped.
                var linkEvent = serverEvent as LinkEvent;
                if (linkEvent != null && trackedFileSpaces.ContainsKey(linkEvent.TargetPath) && linkEvent.Action == ServerEventAction.Deleted)
                {
                    UnsubscribeFromFileSpace(linkEvent.TargetPath);
                }
            }
        }

        /// <summary>
        /// Only forgets the local record; no call is made to the bus. Events still arriving for
        /// that path are logged as unrequested unless another tracked file space contains them.
        /// </summary>
        private void UnsubscribeFromFileSpace(ServerPath fileSpacePath)
        {
            Logger.Debug("Removing subscription to FileSpace '{0}'.", fileSpacePath);

            trackedFileSpaces.Remove(fileSpacePath);
        }

        private void MessageBusOnClientCommandReceived(object sender, ClientCommandEventArgs args)
        {
            lock (syncRoot)
            {
                clientCommands.Add(args.ClientCommand);
                // Threshold for a throttled warning; the queue keeps growing until GetEvents
                // clears it.
                if (clientCommands.Count > 100)
                {
                    Logger.LogOnceEvery(TimeSpan.FromMinutes(5), LogLevel.Error, "Client command queue has {0} commands", clientCommands.Count);
                }
            }
        }

        /// <summary>
        /// Single throws unless the current user's file space appears exactly once in the request.
        /// Revisioned commands are kept only above that revision: at revision 50, a command with
        /// revision 50 is dropped and one with 51 is kept. Unrevisioned commands always pass.
        /// </summary>
        private List<ClientCommand> FilterClientCommandsByFilespaceRevision(IEnumerable<ClientCommand> commands, FileSpaceRevision[] fileSpaceRevisions)
        {
            var currentUserFileSpaceRevision = fileSpaceRevisions
                .Single(fsr => fsr.Path == currentUserFileSpaceServerPath);

            return commands
                .Where(command =>
                    !(command is RevisionedClientCommand) ||
                    ((RevisionedClientCommand) command).Revision > currentUserFileSpaceRevision.Revision)
                .ToList();
        }

        private void MessageBusOnOrganizationEventRecieved(object sender, OrganizationEventArgs contactListEventArgs)
        {
            lock (syncRoot)
            {
                organizationEvents.Add(contactListEventArgs.OrganizationEvent);
                // Warning threshold only; events are kept until GetEvents clears them.
                if (organizationEvents.Count > 500)
                {
                    Logger.LogOnceEvery(TimeSpan.FromMinutes(5), LogLevel.Error, "Organization event queue has {0} events", organizationEvents.Count);
                }
            }
        }

        private void MessageBusOnPolicyEventRecieved(object sender, PolicyEventArgs policyEventArgs)
        {
            lock (syncRoot)
            {
                policyEvents.Add(policyEventArgs.PolicyEvent);
                // Warning threshold only; events are kept until GetEvents clears them.
                if (policyEvents.Count > 100)
                {
                    Logger.LogOnceEvery(TimeSpan.FromMinutes(5), LogLevel.Error, "Policy event queue has {0} events", policyEvents.Count);
                }
            }
        }

        /// <summary>
        /// Compares the request with the tracked set and subscribes new paths in one bus call.
        /// Records are added only after that call returns, so a throw leaves them untracked and the
        /// next GetEvents retries.
        /// </summary>
        private void UpdateFileSpacesSubscriptions(FileSpaceRevision[] fileSpaceRevisions)
        {
            var addedFileSpaceRevisions = fileSpaceRevisions
                .Where(fs => !trackedFileSpaces.ContainsKey(fs.Path))
                .ToArray();
            var removedFileSpacesPaths = trackedFileSpaces
                .Where(tfs => fileSpaceRevisions.All(fsr => fsr.Path != tfs.Key))
                .Select(tfs => tfs.Key)
                .ToArray();

            if (addedFileSpaceRevisions.Any())
            {
                messageBus.SubscribeToFileSpaceEvents(addedFileSpaceRevisions);

                foreach (var fileSpaceRevision in addedFileSpaceRevisions)
                {
                    Logger.Debug("Adding subscription to '{0}' since Revision: {1} with Filter: '{2}'.", fileSpaceRevision.Path, fileSpaceRevision.Revision, fileSpaceRevision.FolderFilter != null ? string.Join(",", fileSpaceRevision.FolderFilter) : string.Empty);

                    trackedFileSpaces.Add(fileSpaceRevision.Path, new FileSpaceRecord(fileSpaceRevision.Revision, fileSpaceRevision.FolderFilter));
                }
            }

            if (removedFileSpacesPaths.Any())
            {
                foreach (var fileSpacePath in removedFileSpacesPaths)
                {
                    UnsubscribeFromFileSpace(fileSpacePath);
                }
            }

            // Raises, never lowers, KnownRevision to the caller's revision, so pushed events the
            // caller already has are skipped later.
            foreach (var fileSpaceRevision in fileSpaceRevisions)
            {
                FileSpaceRecord record;
                if (trackedFileSpaces.TryGetValue(fileSpaceRevision.Path, out record) && record.KnownRevision < fileSpaceRevision.Revision)
                {
                    record.KnownRevision = fileSpaceRevision.Revision;
                }
            }
        }

        /// <summary>
        /// Subscribes once, from the first requested revision. The flag is reset only when
        /// resubscribing after a reconnect fails.
        /// </summary>
        private void EnsureSubscribedToOrganizationEvents(long organizationRevision)
        {
            if (!subscribedToOrganizationEvents)
            {
                messageBus.SubscribeToOrganizationEvents(organizationRevision);
                subscribedToOrganizationEvents = true;
            }
        }

        private void EnsureSubscribedToPolicyEvents(long policyRevision)
        {
            if (!subscribedToPolicyEvents)
            {
                messageBus.SubscribeToPolicyEvents(policyRevision);
                subscribedToPolicyEvents = true;
            }
        }

        /// <summary>
        /// Revisions from the last GetEvents, and whether organization and policy subscriptions
        /// have been made.
        /// </summary>
        private long lastOrganizationRevision;
        private long lastPolicyRevision;
        private bool subscribedToOrganizationEvents;
        private bool subscribedToPolicyEvents;

        private void MessageBusOnConnected(object sender, EventArgs eventArgs)
        {
            lock (syncRoot)
            {
                if (trackedFileSpaces.Any())
                {
                    // Resubscribes from each KnownRevision, so events missed while disconnected
                    // are pushed again. Duplicates are dropped by AddEventToRecordIfNeeded.
                    var fileSpaceRevisions = trackedFileSpaces
                        .Select(kvp => new FileSpaceRevision(kvp.Key, kvp.Value.KnownRevision, kvp.Value.FolderFilter))
                        .ToArray();

                    try
                    {
                        messageBus.SubscribeToFileSpaceEvents(fileSpaceRevisions);
                        messageBus.SubscribeToOrganizationEvents(lastOrganizationRevision);
                        messageBus.SubscribeToPolicyEvents(lastPolicyRevision);
                    }
                    catch (Exception exc)
                    {
                        Logger.Error(exc, "Error occurred while trying to subscribe to events");
                        // Forgets every subscription and buffered event, so the next GetEvents
                        // subscribes everything again from the caller's own revisions.
                        trackedFileSpaces.Clear();
                        subscribedToOrganizationEvents = false;
                        subscribedToPolicyEvents = false;
                    }
                }
            }
        }
    }
}
