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
			ButtonTypes buttonTypes = ButtonTypes.Ok,
			ButtonTypes enabledButtons = ButtonTypes.Ok,
			ButtonTypes defaultButton = ButtonTypes.Ok);
	}
}
