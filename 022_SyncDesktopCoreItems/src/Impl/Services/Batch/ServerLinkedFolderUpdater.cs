/*
 * Server batch for one linked folder, whose server path also serves as the file space. The top
 * folder is resolved from the map and must exist and still be linked, or an ItemException is
 * thrown. Its default metadata is written together with the given user identity. On completion the
 * folder takes the batch revision, and it, its descendants and its ancestors are marked for
 * recalculation.
 */
using System;
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Entities.Identities;
using Sync.Desktop.Core.Items.Impl.Entities;

namespace Sync.Desktop.Core.Items.Impl.Services.Batch
{
	internal class ServerLinkedFolderUpdater : ServerFolderUpdater
	{
		private readonly GuidIdentity userIdentity;

		public ServerLinkedFolderUpdater(
			ServerPath linkedFolderPath,
			GuidIdentity userIdentity,
			long revision,
			FolderUpdateDepth depth,
			ItemMap map,
			ItemUpdater updater)
			: base(linkedFolderPath, revision, depth, map, updater)
		{
			Guard.NotNull(linkedFolderPath, "linkedFolderPath");

			this.userIdentity = userIdentity;
		}

		protected override IInternalFolder UpdateTopFolder()
		{
			var linkedFolder = Map.FindLinkedFolder(FileSpacePath);

			if (linkedFolder == null)
			{
				throw new ItemException("Cannot find linked folder.", FileSpacePath);
			}

			if (linkedFolder.IsUnlinked)
			{
				throw new ItemException("Folder is unlinked.", linkedFolder);
			}

			// The linked folder's path is passed both as the item path and as the file space,
			// because it is the root of that space.
			Updater.SetServerVersionMetadata(FileSpacePath, FileSpacePath, default(DateTime?), FolderMetadata.Default, userIdentity, Revision, RevisionUpdateOption.PreserveRevision);

			return linkedFolder;
		}

		protected override void DoComplete()
		{
			base.DoComplete();

			var linkedFolder = (LinkedFolder)TopFolder;
			linkedFolder.SetServerRevision(Revision);
			linkedFolder.MarkItemAndDescendantsAndAncestorsForRecalculation();
		}
	}
}
