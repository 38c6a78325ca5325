using System;

namespace Sync.Desktop.Common.UI
{
	/// <summary>
	/// The buttons of a dialog; a dialog names the buttons it shows, enables and defaults to as a set.
	/// </summary>
	[Flags]
	public enum ButtonTypes
	{
		None = 0,
		Ok = 1,
		Yes = 2,
		No = 4,
		Cancel = 8,
		Retry = 16,
		Abort = 32,
		Close = 64,
		OK = Ok,
		Okay = Ok,
		TryAgain = Retry
	}
}
