/*
 * Three remap stages in order of value: not started is 0, in progress is 1, finished is 2.
 */
namespace Sync.Desktop.Core.Application {
	public enum ItemsRemapState {
		RemapIsNotStarted,
		RemapIsInProgress,
		RemapIsFinished
	}
}
