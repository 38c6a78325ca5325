namespace Sync.Common.Entities.Policies
{
	public enum PolicyRuleType
	{
		Folder,
		Schedule,
		Enforce,
		WebLink
	}
}
