/*
 * Takes items in the ResolveServerUnicodeEquivalentNameConflictScanned state and runs one
 * ResolveServerUnicodeEquivalentNameConflictTask per item, under the
 * ResolvingServerUnicodeEquivalentNameConflict activity.
 */
namespace Sync.Desktop.Core.Engine.Impl.Rules.Server {
	using Sync.Desktop.Core.Engine.Impl.Tasks.Server;
	using Sync.Desktop.Core.Items;
	using Sync.Desktop.Core.Items.Activities;
	using Sync.Desktop.Core.Items.Dto;
	using Sync.Desktop.Core.Items.StateMachine;

	public class ResolveServerUnicodeEquivalentNameConflictRule : ItemRule<IItem, ItemDto, ResolveServerUnicodeEquivalentNameConflictTask> {

		protected override ItemActivityType ActivityType {
			get { return ItemActivityType.ResolvingServerUnicodeEquivalentNameConflict; }
		}

		protected override ItemState ItemState {
			get { return ItemState.ResolveServerUnicodeEquivalentNameConflictScanned; }
		}

		protected override ResolveServerUnicodeEquivalentNameConflictTask GetTask(ISyncEngineContext context, ItemDto item) {
			// The task receives the source ItemState together with the context's item manager,
			// file manager, storage client and issue-tracking service.
			return new ResolveServerUnicodeEquivalentNameConflictTask(item, ItemState, context.ItemManager, context.FileManager, context.StorageServiceClient, context.SyncIssuesTrackingService);
		}
	}
}
