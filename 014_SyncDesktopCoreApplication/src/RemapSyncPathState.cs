/*
 * Whether a sync path remap is committed (0, the default value) or in progress (1).
 */
namespace Sync.Desktop.Core.Application {
	public enum RemapSyncPathState { 
		SyncPathRemapIsCommited,
		SyncPathRemapIsInProgress
	}
}
