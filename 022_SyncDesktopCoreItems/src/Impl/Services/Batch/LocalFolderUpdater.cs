/*
 * Applies a batch of local file-system metadata to the item map, covering one folder and its
 * immediate children. The FolderUpdater base drives the batch and calls back here to build local
 * keys, write version metadata and mark versions as nonexistent. Each of these writes uses the
 * revision captured at construction, with PreserveRevision. The local revision is incremented
 * once, only after the base has completed the whole batch.
 */
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Desktop.Core.Items.Extensions;
using Sync.Desktop.Core.Items.Impl.Entities;

namespace Sync.Desktop.Core.Items.Impl.Services.Batch
{
	internal class LocalFolderUpdater : FolderUpdater<LocalItemKey, LocalPath>
	{
		private readonly LocalPath topFolderPath;
		private readonly FolderMetadata topFolderMetadata;
		private readonly LocalRevision originalRevision;

		public LocalFolderUpdater(
			LocalPath topFolderPath,
			FolderMetadata topFolderMetadata,
			LocalRevision originalRevision,
			ItemMap map,
			ItemUpdater updater)
			: base(FolderUpdateDepth.ImmediateChildren, map, updater)
		{
			Guard.NotNull(topFolderPath, "topFolderPath");
			Guard.NotNull(topFolderMetadata, "topFolderMetadata");

			this.topFolderPath = topFolderPath;
			this.topFolderMetadata = topFolderMetadata;
			this.originalRevision = originalRevision;
		}

		protected override ItemVersionType ItemVersionType
		{
			get { return ItemVersionType.Local; }
		}

		protected override IInternalFolder UpdateTopFolder()
		{
			SetVersionMetadata(topFolderPath, topFolderMetadata);
			// The top folder's metadata is written before it is looked up by path in the map.
			return Map.FindMappedItem<IInternalFolder>(topFolderPath);
		}

		protected override void SetVersionMetadata(LocalPath path, FileSystemEntryMetadata metadata)
		{
			Updater.SetLocalVersionMetadata(path, metadata, this.originalRevision, RevisionUpdateOption.PreserveRevision);
		}

		protected override LocalItemKey GetItemKey(LocalPath path, FileSystemEntryType type)
		{
			return new LocalItemKey(path, type);
		}

		protected override LocalItemKey GetItemKey(IItem item)
		{
			return item.GetLocalKey();
		}

		protected override void MarkVersionAsNonexistent(LocalItemKey itemKey)
		{
			Updater.MarkLocalVersionAsNonexistent(itemKey, originalRevision, RevisionUpdateOption.PreserveRevision);
		}

		protected override void DoComplete()
		{
			base.DoComplete();
			// This runs after base.DoComplete, so the writes made while completing still carry the
			// original revision rather than the incremented one.
			Updater.IncrementLocalRevision();
		}
	}
}
