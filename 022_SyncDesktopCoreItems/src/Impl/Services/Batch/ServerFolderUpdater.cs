/*
 * Shared base for batches that apply a server snapshot of one file space at a fixed revision. Keys
 * are built against FileSpacePath, and each metadata, permission, tag and lock write passes
 * Revision with PreserveRevision. SetPermissions, AddFileLock and SetTags accept only items whose
 * key is already in AddedItems, so an item must be added before extra data is attached to it. File
 * locks received during the batch are remembered, and Complete clears the lock on any other locked
 * file under the top folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Entities.Identities;
using Sync.Common.Entities.Permissions;
using Sync.Common.Utils.Extensions;
using Sync.Desktop.Core.Items.Extensions;
using Sync.Desktop.Core.Items.Impl.Entities;

namespace Sync.Desktop.Core.Items.Impl.Services.Batch
{
	internal abstract class ServerFolderUpdater : FolderUpdater<ServerItemKey, ServerPath>, IServerFolderUpdater
	{
		protected ServerFolderUpdater(ServerPath fileSpacePath, long revision, FolderUpdateDepth depth, ItemMap map, ItemUpdater updater)
			: base(depth, map, updater)
		{
			Guard.NotNull(fileSpacePath, "fileSpacePath");
			// The revision must be positive, so zero or a negative value fails here.
			Guard.Requires(revision > 0, "revision");

			FileSpacePath = fileSpacePath;
			Revision = revision;
			AddedFileLocks = new HashSet<ServerPath>();
		}

		protected ServerPath FileSpacePath { get; private set; }

		protected long Revision { get; private set; }

		protected HashSet<ServerPath> AddedFileLocks { get; private set; }

		protected override ItemVersionType ItemVersionType
		{
			get { return ItemVersionType.Server; }
		}

		public void SetPermissions(ServerPath path, FileSystemEntryType type, IEnumerable<Permission> permissions)
		{
			Guard.NotNull(path, "path");
			Guard.NotNull(permissions, "permissions");

			var itemKey = GetItemKey(path, type);

			if (!AddedItems.Contains(itemKey))
			{
				throw new ItemException("Item has not been added.");
			}

			Updater.ReplacePermissions(itemKey, permissions, Revision, RevisionUpdateOption.PreserveRevision);
		}

		public void AddFileLock(ServerFileLock fileLock)
		{
			Guard.NotNull(fileLock, "fileLock");

			var itemKey = GetItemKey(fileLock.Path, FileSystemEntryType.File);

			if (!AddedItems.Contains(itemKey))
			{
				throw new ItemException("File has not been added.", fileLock.Path);
			}

			Updater.SetServerFileLock(fileLock, FileSpacePath, Revision, RevisionUpdateOption.PreserveRevision);
			// The path is recorded so that DoComplete keeps this lock instead of clearing it.
			AddedFileLocks.Add(fileLock.Path);
		}

		public void SetTags(ServerPath path, FileSystemEntryType type, string[] tags)
		{
			Guard.NotNull(path, "path");

			var itemKey = GetItemKey(path, type);

			if (!AddedItems.Contains(itemKey))
			{
				throw new ItemException("Item has not been added.");
			}

			Updater.ReplaceTags(itemKey, Revision, tags, RevisionUpdateOption.PreserveRevision);
		}

		protected override void DoStart()
		{
			base.DoStart();
			Updater.ApplyUnsupportedMoveConfigurationFix(TopFolder);
			Updater.BreakPendingMovesInSubTree(TopFolder);
		}

		protected override void SetVersionMetadata(ServerPath path, FileSystemEntryMetadata metadata)
		{
			// Ordinary items get no date and no user identity; only the top folders of subclasses
			// pass their own values.
			Updater.SetServerVersionMetadata(path, FileSpacePath, default(DateTime?), metadata, null, Revision, RevisionUpdateOption.PreserveRevision);
		}

		protected override void MarkVersionAsNonexistent(ServerItemKey itemKey)
		{
			Updater.MarkServerVersionAsNonexistent(itemKey, Revision, RevisionUpdateOption.PreserveRevision);
		}

		protected override ServerItemKey GetItemKey(ServerPath path, FileSystemEntryType type)
		{
			return new ServerItemKey(path, FileSpacePath, type);
		}

		protected override ServerItemKey GetItemKey(IItem item)
		{
			return item.GetServerKey();
		}

		protected override void DoComplete()
		{
			base.DoComplete();

			// This visits descendants down to MaxDepth. For example, if locked files A and B are
			// under the top folder but only A's lock arrived through AddFileLock, B's ServerLock
			// is set to null.
			TopFolder
				.GetDescendants(TraversalDirection.Down, MaxDepth)
				.OfType<File>()
				.Where(file => file.IsServerVersionLocked && !AddedFileLocks.Contains(file.ServerPath))
				.ForEach(file => file.ServerLock = null);
		}
	}
}
