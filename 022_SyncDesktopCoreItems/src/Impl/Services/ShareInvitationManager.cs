/*
 * Keeps share invitations in memory by target path, along with two pending sets: paths to save and
 * paths to delete. The map is loaded once, and then the two marking methods record changes. Those
 * methods keep each path in at most one pending set, so the last call made for a path decides
 * whether it is saved or deleted. The two command methods turn a pending set into repository
 * commands and empty it, so each recorded change yields a command only once.
 */
using System.Collections.Generic;
using System.Linq;
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Desktop.Core.Items.Impl.Entities;
using Sync.Desktop.Core.Items.Impl.Services.Repository;
using Sync.Desktop.Core.Items.Impl.Services.Repository.Commands;

namespace Sync.Desktop.Core.Items.Impl.Services
{
    /// <summary>Keeps the share invitations in memory and the changes to save with the next repository transaction.</summary>
    internal class ShareInvitationManager
    {
        private readonly IItemRepository itemRepository;
        /// <summary>
        /// Current invitations by target path; a later invitation for the same path replaces the
        /// earlier one.
        /// </summary>
        private readonly Dictionary<ServerPath, ShareInvitation> invitations = new Dictionary<ServerPath, ShareInvitation>();
        private readonly Dictionary<ServerPath, ShareInvitation> invitationsToUpdate = new Dictionary<ServerPath, ShareInvitation>();
        private readonly HashSet<ServerPath> invitationsToRemove = new HashSet<ServerPath>();

        public ShareInvitationManager(IItemRepository itemRepository)
        {
            Guard.NotNull(itemRepository, "itemRepository");

            this.itemRepository = itemRepository;
        }

        public void InitializeWithLoadedInvitations(IEnumerable<ShareInvitation> loadedInvitations)
        {
            Guard.NotNull(loadedInvitations, "loadedInvitations");

            // Only the map is cleared; pending updates and removals recorded earlier stay queued.
            invitations.Clear();
            foreach (var invitation in loadedInvitations)
            {
                // The indexer is used rather than Add, so a duplicate target path in the loaded
                // list keeps the last invitation instead of throwing.
                invitations[invitation.TargetPath] = invitation;
            }
        }

        public IEnumerable<ShareInvitation> GetInvitations()
        {
            // ToList returns a copy, so callers can enumerate it while the map changes.
            return invitations.Values.ToList();
        }

        public ShareInvitation GetInvitation(ServerPath targetPath)
        {
            ShareInvitation invitation;
            return invitations.TryGetValue(targetPath, out invitation) ? invitation : null;
        }

        public void MarkInvitationForUpdate(ShareInvitation invitation)
        {
            Guard.NotNull(invitation, "invitation");

            invitations[invitation.TargetPath] = invitation;
            invitationsToUpdate[invitation.TargetPath] = invitation;
            // Cancels a pending delete: removing path P and then updating P leaves one save
            // command and no delete.
            invitationsToRemove.Remove(invitation.TargetPath);
        }

        public void MarkInvitationForRemoval(ServerPath targetPath)
        {
            Guard.NotNull(targetPath, "targetPath");

            invitations.Remove(targetPath);
            invitationsToUpdate.Remove(targetPath);
            // The HashSet ignores repeats, so removing a path twice queues one delete; a path that
            // was never loaded is still queued.
            invitationsToRemove.Add(targetPath);
        }

        public IEnumerable<SaveShareInvitationCommand> GetCommandsForShareInvitationUpdate()
        {
            // ToList builds the commands before Clear runs; a lazy Select would otherwise
            // enumerate the emptied dictionary and yield nothing.
            var commands = invitationsToUpdate.Values.Select(i => new SaveShareInvitationCommand(itemRepository, i)).ToList();
            invitationsToUpdate.Clear();
            return commands;
        }

        public IEnumerable<DeleteShareInvitationCommand> GetCommandsForShareInvitationRemoval()
        {
            // Materialized before Clear for the same reason as the update commands.
            var commands = invitationsToRemove.Select(p => new DeleteShareInvitationCommand(itemRepository, p)).ToList();
            invitationsToRemove.Clear();
            return commands;
        }
    }
}
