/*
 * Maps scope entities to scope DTOs and back by runtime type, with one arm per scope kind: user,
 * user type, group, client, client type and client category. Ids and type strings are copied as
 * they are; only the client category passes through its own enum converter. A scope kind without
 * an arm ends in an exception with the message "Invalid scope."
 */
using Sync.Common.Contracts;
using Sync.Common.Entities.Policies.Scopes;
using Sync.Common.Utils;

namespace Sync.Common.Dtos.Policies.Scopes
{
    public static class PolicyScopeExtensions
    {
        public static PolicyScopeDto ToDto(this PolicyScope scope)
        {
            Guard.NotNull(scope, "scope");

            return Switch<PolicyScopeDto>.OnType(scope)
                                .Case((UserPolicyScope userScope) => new UserPolicyScopeDto { UserID = userScope.UserID })
                                .Case((UserTypePolicyScope userTypeScope) => new UserTypePolicyScopeDto {UserType = userTypeScope.UserType})
                                .Case((GroupPolicyScope groupScope) => new GroupPolicyScopeDto { GroupID = groupScope.GroupID })
                                .Case((ClientPolicyScope clientScope) => new ClientPolicyScopeDto { ClientID = clientScope.ClientID })
                                .Case((ClientTypePolicyScope clientTypeScope) => new ClientTypePolicyScopeDto { ClientType = clientTypeScope.ClientType })
                                .Case((ClientCategoryScope clientCategoryScope) => new ClientCategoryPolicyScopeDto { ClientCategory = clientCategoryScope.ClientCategory.ToDto() })
                                .OtherwiseThrow("Invalid scope.")
                                .Result;
        }

        /// <summary>
        /// PolicyExtensions maps a null scope to null itself and calls this only when a scope is
        /// present.
        /// </summary>
        public static PolicyScope ToEntity(this PolicyScopeDto scopeDto)
        {
            Guard.NotNull(scopeDto, "scopeDto");

            return Switch<PolicyScope>.OnType(scopeDto)
                          .Case((UserPolicyScopeDto userScopeDto) => new UserPolicyScope(userScopeDto.UserID))
                          .Case((UserTypePolicyScopeDto userTypeScopeDto) => new UserTypePolicyScope(userTypeScopeDto.UserType))
                          .Case((GroupPolicyScopeDto groupScopeDto) => new GroupPolicyScope(groupScopeDto.GroupID))
                          .Case((ClientPolicyScopeDto clientScopeDto) => new ClientPolicyScope(clientScopeDto.ClientID))
                          .Case((ClientTypePolicyScopeDto clientTypeScopeDto) => new ClientTypePolicyScope(clientTypeScopeDto.ClientType))
                          .Case((ClientCategoryPolicyScopeDto clientCategoryScopeDto) => new ClientCategoryScope(clientCategoryScopeDto.ClientCategory.ToEntity()))
                          .OtherwiseThrow("Invalid scope.")
                          .Result;
        }
    }
}
