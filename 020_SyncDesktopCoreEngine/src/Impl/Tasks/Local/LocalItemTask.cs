/*
 * Base class for item tasks that act on the local file system. It holds the file system and the
 * two values the caller reads when the task is done: when the activity counts as complete, and the
 * indexing request, if any.
 */
using Sync.Common.Contracts;
using Sync.Common.Utils;
using Sync.Desktop.Core.Common.IO;
using Sync.Desktop.Core.Common.Tasks;
using Sync.Desktop.Core.Common.Tasks.Impl;
using Sync.Desktop.Core.Items;
using Sync.Desktop.Core.Items.Dto;
using Sync.Desktop.Core.Items.Indexing;
using Sync.Desktop.Core.Items.StateMachine;
using IFile = Sync.Desktop.Core.Items.IFile;

namespace Sync.Desktop.Core.Engine.Impl.Tasks.Local
{
	public abstract class LocalItemTask<TItem, TItemDto> : ItemTask<TItem, TItemDto>, ILocalItemTask
		where TItem : class, IItem
		where TItemDto : ItemDto
	{
		protected LocalItemTask(NLog.Logger logger, TItemDto item,
			ItemState itemState, IItemManager itemManager, IFileSystem fileSystem)
			: base(logger, item, itemState, itemManager)
		{
			Guard.NotNull(fileSystem, "fileSystem");

			FileSystem = fileSystem;
			// By default, the activity completes after indexing. Subclasses may change this;
			// MapLinkedFolderTask sets Immediate.
			ActivityCompletionTime = ActivityCompletionTime.AfterIndexing;
		}

		public ActivityCompletionTime ActivityCompletionTime { get; protected set; }
		/// <summary>
		/// This stays null unless a subclass sets it while processing.
		/// </summary>
		public LocalIndexingRequest IndexingRequest { get; protected set; }

		protected IFileSystem FileSystem { get; }
	}
}
