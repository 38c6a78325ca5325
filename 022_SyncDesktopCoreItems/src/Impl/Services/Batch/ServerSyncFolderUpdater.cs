/*
 * Server batch for the current user's own file space, rooted at that user's file-space folder.
 * Start also writes default metadata for the sync folder and deletes all shares, so shares must be
 * added again through AddShare during the batch. AddLinkedFolder links each reported folder and
 * records its path. On Complete, every mapped linked folder that was not recorded is unlinked, and
 * the file-space folder takes the batch revision and is marked for recalculation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Utils.Extensions;
using Sync.Desktop.Core.Items.Extensions;
using Sync.Desktop.Core.Items.Impl.Entities;

namespace Sync.Desktop.Core.Items.Impl.Services.Batch
{
	internal class ServerSyncFolderUpdater : ServerFolderUpdater, IServerSyncFolderUpdater
	{
		private readonly HashSet<ServerPath> addedLinkedFolders = new HashSet<ServerPath>();

		public ServerSyncFolderUpdater(long revision, FolderUpdateDepth depth, ItemMap map, ItemUpdater updater)
			: base(map.CurrentUserFileSpaceFolder.ServerPath, revision, depth, map, updater)
		{
		}

		public void AddLinkedFolder(
			ServerPath path,
			ServerPath linkPath,
			DateTime? linkCreationDate,
			bool isSyncedByDefault)
		{
			Guard.NotNull(path, "path");
			Guard.NotNull(linkPath, "linkPath");
			// Linking is allowed only while the batch is InProcess, between Start and Complete.
			CheckState(BatchUpdaterState.InProcess);

			Updater.LinkFolder(path, linkPath, Revision, RevisionUpdateOption.PreserveRevision, linkCreationDate, isSyncedByDefault);
			addedLinkedFolders.Add(path);
		}

		public void AddShare(ShareInvitation shareInvitation, long revision)
		{
			Guard.NotNull(shareInvitation, "shareInvitation");
			// This uses the revision passed in by the caller, not the batch Revision.
			Updater.UpdateShare(shareInvitation, revision, FileSpacePath, RevisionUpdateOption.PreserveRevision);
		}

		protected override IInternalFolder UpdateTopFolder()
		{
			Updater.SetServerVersionMetadata(FileSpacePath, FileSpacePath, default(DateTime?), FolderMetadata.Default, null, Revision, RevisionUpdateOption.PreserveRevision);
			return Map.CurrentUserFileSpaceFolder;
		}

		protected override void DoStart()
		{
			base.DoStart();
			Updater.SetServerVersionMetadata(Map.SyncFolder.ServerPath, FileSpacePath, default(DateTime?), FolderMetadata.Default, null, Revision, RevisionUpdateOption.PreserveRevision);
			// Recording the sync folder's key in AddedItems lets later SetPermissions and SetTags
			// calls target it.
			AddedItems.Add(Map.SyncFolder.GetServerKey());
			Updater.DeleteAllShares(Revision, FileSpacePath, RevisionUpdateOption.PreserveRevision);
		}

		protected override void DoComplete()
		{
			base.DoComplete();

			// For example, if the map holds linked folders X and Y and only X was passed to
			// AddLinkedFolder, Y is unlinked. Distinct makes sure each path is unlinked only once.
			Map
				.GetLinkedFolders()
				.Select(linkedFolder => linkedFolder.ServerPath)
				.Where(path => !addedLinkedFolders.Contains(path))
				.Distinct()
				.Materialize()
				.ForEach(path => Updater.UnlinkFolder(path, Revision, RevisionUpdateOption.PreserveRevision));

			Map.CurrentUserFileSpaceFolder.SetServerRevision(Revision);
			Map.CurrentUserFileSpaceFolder.MarkItemAndDescendantsAndAncestorsForRecalculation();
		}

		protected override bool ShouldIgnoreNonexistentItem(IItem item)
		{
			// Linked folders are excluded here because DoComplete handles the ones that were not
			// reported by unlinking them.
			return item is LinkedFolder;
		}
	}
}
