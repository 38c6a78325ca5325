/*
 * Declares the asynchronous contract for a metadata service client, covering client registration,
 * file lookups and tags, admin and per-client policies, server tasks, file locks, explicit
 * permissions and organization updates. It extends IServiceClientInitializer with
 * MetadataServiceClientConfiguration, so the same object carries its setup entry point. Several
 * calls return ResultWithRevision, which pairs the returned entity with a revision value.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

using Sync.Common.Contracts;
using Sync.Common.Entities;
using Sync.Common.Entities.ExplicitPermissions;
using Sync.Common.Entities.Files;
using Sync.Common.Entities.Organizations;
using Sync.Common.Entities.Policies;
using Sync.Common.Entities.ServerTasks;
using Sync.Common.ServiceClients.Common;
using Sync.Common.Utils;

using static Sync.Common.Contracts.Guard;

namespace Sync.Common.ServiceClients.Metadata
{
    public interface IMetadataServiceClient : IServiceClientInitializer<MetadataServiceClientConfiguration>
    {
        #region Client
        Task<IEnumerable<Client>> GetClientsAsync();
        Task RegisterClientAsync(Client client);
        Task UpdateClientAsync(Client client);
        #endregion

        #region Files
        /// <summary>
        /// Both file lookups take an optional FileSystemObjectOptionalProperties that defaults to
        /// null when omitted. They differ only in whether the string is an owner path or a plain
        /// path.
        /// </summary>
        Task<FileSystemObject> FindFileSystemObjectByOwnerPath(string ownerPath, FileSystemObjectOptionalProperties optionalProperties = null);

        Task<FileSystemObject> FindFileSystemObjectByPath(string path, FileSystemObjectOptionalProperties optionalProperties = null);

        Task CreateTagAsync(string fileID, string tag);

        Task DeleteTagAsync(string fileID, string tag);
        #endregion

        #region Policies
        Task<IEnumerable<AdminPolicy>> GetAdminPoliciesAsync();
        Task<AdminPolicy> GetAdminPolicyAsync(long policyID);
        /// <summary>
        /// CreateAdminPolicyAsync returns a long, the same type that GetAdminPolicyAsync and
        /// DeleteAdminPolicyAsync take as the policy ID.
        /// </summary>
        Task<long> CreateAdminPolicyAsync(AdminPolicy policy);
        Task UpdateAdminPolicyAsync(AdminPolicy policy);
        Task DeleteAdminPolicyAsync(long policyID);
        #endregion

        #region Client Policies
        /// <summary>
        /// The merged admin policy comes back with a revision, while GetEffectiveClientPolicyAsync
        /// returns a bare Policy.
        /// </summary>
        Task<ResultWithRevision<Policy>> GetMergedAdminPolicyAsync(string clientID);

        Task SendReapplyAdminPolicyCommandAsync(string clientID);

        Task<Policy> GetEffectiveClientPolicyAsync(string clientID);

        Task UpdateEffectiveClientPolicyAsync(string clientID, Policy policy);
        #endregion

        #region Server Tasks
        /// <summary>
        /// All three server-task calls wrap their results in ResultWithRevision. The list query
        /// takes a ServerTaskQuery, the type that IServerTaskQueryBuilder.Build produces.
        /// </summary>
        Task<ResultWithRevision<ServerTask>> CreateServerTaskAsync(ServerTask task);
        Task<ResultWithRevision<ServerTask>> GetServerTaskAsync(long taskID);
        Task<ResultWithRevision<IEnumerable<ServerTask>>> GetServerTasksAsync(ServerTaskQuery taskQuery);
        #endregion

        #region Locks
        /// <summary>
        /// LockFile returns the lock together with a revision, whereas UnlockFile returns only a
        /// long.
        /// </summary>
        Task<ResultWithRevision<FileLock>> LockFile(string fileID, bool strict);
        Task<long> UnlockFile(string fileID);
        #endregion

        #region Explicit Permissions
        Task<ExplicitPermission> CreateExplicitPermission(PostExplicitPermissionRequest request);

        Task<ExplicitPermission> UpdateExplicitPermission(string permissionID, PatchExplicitPermissionRequest request);

        Task<ExplicitPermission[]> GetExplicitPermissions(string fileSystemObjectId, ExplicitPermissionType type);

        Task DeleteExplicitPermission(string fileSystemObjectID, string permissionID);
        #endregion

        #region Organization
        Task UpdateOrganizationAsync(ValueChange<Organization> organizationChange);
        #endregion
    }
}
