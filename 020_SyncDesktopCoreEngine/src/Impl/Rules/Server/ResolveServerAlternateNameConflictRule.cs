/*
 * Takes items in the ResolveServerAlternateNameConflictScanned state and runs one
 * ResolveServerAlternateNameConflictTask per item, under the ResolvingServerAlternateNameConflict
 * activity.
 */
namespace Sync.Desktop.Core.Engine.Impl.Rules.Server {
	using Sync.Desktop.Core.Engine.Impl.Tasks.Server;
	using Sync.Desktop.Core.Items;
	using Sync.Desktop.Core.Items.Activities;
	using Sync.Desktop.Core.Items.Dto;
	using Sync.Desktop.Core.Items.StateMachine;

	public class ResolveServerAlternateNameConflictRule : ItemRule<IItem, ItemDto, ResolveServerAlternateNameConflictTask> {

		protected override ItemActivityType ActivityType {
			get { return ItemActivityType.ResolvingServerAlternateNameConflict; }
		}

		protected override ItemState ItemState {
			get { return ItemState.ResolveServerAlternateNameConflictScanned; }
		}

		protected override ResolveServerAlternateNameConflictTask GetTask(ISyncEngineContext context, ItemDto item) {
			// The task receives the source ItemState together with the context's item manager,
			// file manager, storage client and issue-tracking service.
			return new ResolveServerAlternateNameConflictTask(item, ItemState, context.ItemManager, context.FileManager, context.StorageServiceClient, context.SyncIssuesTrackingService);
		}
	}
}
