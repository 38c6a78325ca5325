/*
 * Stored as a byte; None is 4, after Owner, and every alias maps to View, Modify or FullControl.
 */
namespace Sync.Common.Entities.Permissions
{
	public enum PermissionLevel : byte
	{
		View,
		Modify,
		FullControl,
		Owner,
		None,
		Read = View,
		ReadOnly = View,
		Write = Modify,
		ViewOnly = View,
		Contribute = Modify,
		CoOwner = FullControl,
		Full = FullControl
	}
}
