namespace Sync.Common.Entities.Policies
{
	public enum PolicyType
	{
		Effective,
		Admin,
    Reviewed,
    Approved,
    RestoreByDate,
	}
}
