/*
 * Six alias names, None through Weblinks, share Effective's value of zero, so converted to a
 * number they can't be told apart from Effective.
 */
namespace Sync.Common.Entities.Policies
{
	public enum PolicyType
	{
		Effective,
		Admin,
    Reviewed,
    Approved,
    RestoreByDate,
    EffectiveSharing,

    // Other names callers give the same policies.
    ReviewedAdmin = Reviewed,
    ApproveInProgress = Approved,
    None = Effective,
    ClientPolicy = Effective,
    SyncBox = Effective,
    Sharing = Effective,
    Schedule = Effective,
    Weblinks = Effective,
	}
}
