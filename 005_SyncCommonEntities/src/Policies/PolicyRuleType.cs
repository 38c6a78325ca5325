/*
 * Kinds of policy rule, with alias names for WebLink and Folder.
 */
namespace Sync.Common.Entities.Policies
{
	public enum PolicyRuleType
	{
		Folder,
		Schedule,
		Enforce,
		WebLink,
		Weblink = WebLink,
		FolderPolicyRule = Folder,
		FoldersPolicyRule = Folder
	}
}
