namespace Sync.Desktop.Common.UI.Dialogs
{
	public interface IDialogManager
	{
		/// <summary>
		/// Shows a message and returns the button the user pressed.
		/// </summary>
		ButtonTypes? ShowDialog(
			string message,
			DialogType dialogType,
			string title = null,
			ButtonTypes buttons = ButtonTypes.Ok,
			ButtonTypes enabledButtons = ButtonTypes.Ok,
			ButtonTypes defaultButtons = ButtonTypes.Ok);
	}
}
