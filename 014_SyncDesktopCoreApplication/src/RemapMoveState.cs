/*
 * Remap move stages with explicit values 0 to 5, so each name keeps its number if members are
 * reordered.
 */
namespace Sync.Desktop.Core.Application {
	public enum RemapMoveState {
		Commited = 0,
		CopyInProgress = 1,
		MoveInProgress = 2,
		CommitDeletionInProgress = 3,
		RollbackMoveInProgress = 4,
		RollbackCopyInProgress = 5
	}
}
