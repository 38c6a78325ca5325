/*
 * Limits who may use a weblink; CompanyOnly aliases SameOrganization.
 */
namespace Sync.Common.Entities.Policies.Rules
{
  public enum WeblinkUserRestriction
  {
    None,
    Registered,
    SameOrganization,
    CompanyOnly = SameOrganization
  }
}
