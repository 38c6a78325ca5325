/*
 * Moves an item on the server through the storage service, or renames a folder link inside its
 * parent. It then records the revision the server returned and reports the move to the item
 * manager. ProcessItem picks the source and target paths and sends the move with the item's
 * current server revision. The revision from the response is stored in MovedInRevision and passed
 * to NotifyAboutServerMove with UpdateRevision.
 */
using NLog;
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Desktop.Core.Items;
using Sync.Desktop.Core.Items.Dto;
using Sync.Desktop.Core.Items.Extensions;
using Sync.Desktop.Core.Items.StateMachine;
using Sync.Server.WebServices.StorageService.Client.Common.Exceptions;
using Sync.Server.WebServices.StorageService.Client.StorageService;

namespace Sync.Desktop.Core.Engine.Impl.Tasks.Server
{
	public class MoveServerItemTask : ItemTask<IItem, ItemDto>
	{
		private static readonly Logger ClassLogger = LogManager.GetCurrentClassLogger();

		private readonly IStorageServiceClient storageServiceClient;

		public MoveServerItemTask(ItemDto item, ItemState itemState, IItemManager itemManager, IStorageServiceClient storageServiceClient)
			: base(ClassLogger, item, itemState, itemManager)
		{
			Guard.NotNull(storageServiceClient, "storageServiceClient");

			this.storageServiceClient = storageServiceClient;

			// The null-conditional means an item with no pending move logs a null NewPath instead
			// of failing in the constructor.
			AddLogMessageProperty("NewPath", item.PendingMoveTo?.ServerPath);
		}

		public long MovedInRevision { get; private set; }

		protected override void ProcessItem()
		{
			ServerPath sourceItemPath, targetItemPath;

			var link = ItemToProcess as FolderDto;
			// A folder that has a link path is renamed where it is, under the link's parent. For
			// example, link /a/b with pending local name c gives target /a/c.
			if (link?.LinkPath != null)
			{
				sourceItemPath = link.LinkPath;
				targetItemPath = link.LinkPath.Parent.Append(link.PendingMoveTo.LocalPath.Name);
				Logger.Debug("Renaming link from '{0}' to '{1}'", sourceItemPath, targetItemPath);
			}
			else
			{
				sourceItemPath = ItemToProcess.PathMapping.ServerPath;
				targetItemPath = ItemToProcess.PendingMoveTo.ServerPath;
			}

			var response = storageServiceClient.MoveItem(sourceItemPath, targetItemPath, ItemToProcess.ServerRevision);

			// This is set before the notification, so it keeps the server's revision even if
			// NotifyAboutServerMove throws.
			MovedInRevision = response.Revision.Value;

			ItemManager.NotifyAboutServerMove(sourceItemPath, targetItemPath, ItemToProcess.ServerFileSpacePath,
				response.Revision.Value, RevisionUpdateOption.UpdateRevision);
		}
	}
}
