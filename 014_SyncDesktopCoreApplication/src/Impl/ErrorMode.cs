/*
 * Two error-handling modes: Throw (0, which is default(ErrorMode)) and Log (1).
 */
namespace Sync.Desktop.Core.Application.Impl {
	public enum ErrorMode { 
		Throw,
		Log
	}
}
