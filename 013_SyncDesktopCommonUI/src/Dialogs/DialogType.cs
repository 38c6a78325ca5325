/*
 * Dialog kinds; ErrorDialog and WarningDialog share the values of Error and Warning.
 */
namespace Sync.Desktop.Common.UI.Dialogs
{
	public enum DialogType
	{
		Information,
		Warning,
		Error,
		Critical,
		Question,
		Confirmation,
		Ok,
		ErrorDialog = Error,
		WarningDialog = Warning
	}
}
