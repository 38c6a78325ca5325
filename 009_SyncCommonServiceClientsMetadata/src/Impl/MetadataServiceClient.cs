/*
 * Wraps a REST metadata service behind typed async calls for clients, file lookups, tags, admin
 * and client policies, server tasks, file locks, explicit permissions and organization updates.
 * Each public method checks its arguments, builds a relative URI from the private Get…Uri helpers
 * and sends it through the base class's verb helpers. DTOs are converted with ToDto and ToEntity,
 * and continuations are chained with Then. Some calls return the raw response instead of a typed
 * body so that ReadWithRevisionAsync or ParseRevisionHeader can also read the X-Revision header.
 * Every URI starts from the organization and user in Configuration, which is read again on each
 * call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Threading.Tasks;
using System.Web;
using Sync.Common.Contracts;
using Sync.Common.Dtos.Policies;
using Sync.Common.Entities;
using Sync.Common.Entities.ServerTasks;
using Sync.Common.ServiceClients.Common;
using Sync.Common.ServiceClients.Common.Dtos;
using Sync.Common.ServiceClients.Common.Dtos.Commands;
using Sync.Common.ServiceClients.Common.Dtos.ExplicitPermissions;
using Sync.Common.ServiceClients.Common.Dtos.Files;
using Sync.Common.ServiceClients.Common.Dtos.Organizations;
using Sync.Common.ServiceClients.Common.Dtos.ServerTasks;
using Sync.Common.ServiceClients.Common.Exceptions;
using Sync.Common.ServiceClients.Common.Logging;
using Sync.Common.ServiceClients.Common.Utils;
using Sync.Common.ServiceClients.Metadata.Impl.Dtos;
using Sync.Common.Utils;
using Sync.Common.Utils.Extensions;

namespace Sync.Common.ServiceClients.Metadata.Impl
{
    using EntityPolicy = Sync.Common.Entities.Policies.Policy;
    using DtoPolicy = Sync.Common.Dtos.Policies.PolicyDto;

    using EntityExplicitPermission = Sync.Common.Entities.ExplicitPermissions.ExplicitPermission;
    using DtoExplicitPermission = Sync.Common.ServiceClients.Common.Dtos.ExplicitPermissions.ExplicitPermissionDto;

    using EntityFileSystemObject = Sync.Common.Entities.Files.FileSystemObject;
    using DtoFileSystemObject = ServiceClients.Common.Dtos.Files.FileSystemObjectDto;

    using EntityFileLock = Sync.Common.Entities.Files.FileLock;
    using DtoFileLock = ServiceClients.Common.Dtos.Files.FileLockDto;

    public class MetadataServiceClient : ServiceClientBase<MetadataServiceClientConfiguration>, IMetadataServiceClient
    {
        /// <summary>
        /// Response header carrying a revision number; ParseRevisionHeader parses it as a long for
        /// merged policies, server tasks, locks and unlocks.
        /// </summary>
        private const string RevisionHeaderName = "X-Revision";

        public MetadataServiceClient(IRequestLogger requestLogger)
            : base(requestLogger)
        {
        }

        public Task<IEnumerable<Client>> GetClientsAsync()
        {
            // Select is lazy, so ToEntity runs each time the returned sequence is enumerated, not
            // once when the response arrives.
            return GetAsync<ListResultDto<ClientDto>>(GetClientContainerUri())
                .Then(result => result.Items.Select(x => x.ToEntity()));
        }

        public Task RegisterClientAsync(Client client)
        {
            Guard.NotNull(client, "client");
            // Registration requires a client category, but UpdateClientAsync does not check it.
            Guard.NotNull(client.ClientCategory, "client", "client.ClientCategory != null");

            // The ID is moved from the body into the URI and cleared in the DTO, so PUT addresses
            // the client at its own ID and the body carries no ID.
            var dto = client.ToDto();
            var clientID = dto.ID;
            dto.ID = null;

            return PutAsync(GetClientUri(clientID), dto);
        }

        public Task UpdateClientAsync(Client client)
        {
            Guard.NotNull(client, "client");

            var dto = client.ToDto();
            var clientID = dto.ID;
            dto.ID = null;

            // PATCH is used here, unlike the PUT in RegisterClientAsync, against the same client
            // URI.
            return PatchAsync(GetClientUri(clientID), dto);
        }

        public Task<EntityFileSystemObject> FindFileSystemObjectByOwnerPath(string ownerPath, FileSystemObjectOptionalProperties optionalProperties = null)
        {
            Guard.NotNullOrEmpty(ownerPath, "ownerPath");

            var parameters = CreateQueryStringParameterCollection();
            // The parameter collection's string form is appended after '?' to the files container
            // URI, giving files?owner_path=….
            parameters["owner_path"] = ownerPath;

            if (optionalProperties != null && optionalProperties.TrashInfo)
            {
                // bool.TrueString.ToLower() yields "true". The flag is sent only when trash info
                // is requested and is left out otherwise.
                parameters["include_trash_info"] = bool.TrueString.ToLower();
            }
            
            var uri = string.Format("{0}?{1}", GetFileContainerUri(), parameters);

            // An empty list gives null, and one item gives its entity. More than one item makes
            // Single throw InvalidOperationException, which faults the returned task.
            return GetAsync<ListResultDto<DtoFileSystemObject>>(uri)
                .Then(result => result.Items.Any() ? result.Items.Single().ToEntity() : null);
        }

        public Task<EntityFileSystemObject> FindFileSystemObjectByPath(string path, FileSystemObjectOptionalProperties optionalProperties = null)
        {
            Guard.NotNullOrEmpty(path, "path");
            
            var parameters = CreateQueryStringParameterCollection();
            // Same query as the owner-path lookup, but keyed by the path parameter.
            parameters["path"] = path;

            if (optionalProperties != null && optionalProperties.TrashInfo)
            {
                parameters["include_trash_info"] = bool.TrueString.ToLower();
            }
            
            var uri = string.Format("{0}?{1}", GetFileContainerUri(), parameters);

            return GetAsync<ListResultDto<DtoFileSystemObject>>(uri)
                .Then(result => result.Items.Any() ? result.Items.Single().ToEntity() : null);
        }

        public Task CreateTagAsync(string fileID, string tag)
        {
            Guard.NotNullOrEmpty(fileID, "fileID");
            Guard.NotNullOrEmpty(tag,    "tag");

            // Creating a tag is a bodiless PUT built with CreateRequestMessage, because no DTO is
            // sent. File ID and tag are both URL-encoded by GetTagUri.
            return SendAsync(CreateRequestMessage(HttpMethod.Put, GetTagUri(fileID, tag)));
        }

        public Task DeleteTagAsync(string fileID, string tag)
        {
            Guard.NotNullOrEmpty(fileID, "fileID");
            Guard.NotNullOrEmpty(tag,    "tag");

            return DeleteAsync(GetTagUri(fileID, tag));
        }

        public Task<IEnumerable<Sync.Common.Entities.Policies.AdminPolicy>> GetAdminPoliciesAsync()
        {
            return GetAsync<AdminPolicyDto[]>(GetAdminPolicyContainerUri())
                .Then(result => result.Select(item => item.ToEntity()));
        }

        public Task<Sync.Common.Entities.Policies.AdminPolicy> GetAdminPolicyAsync(long policyID)
        {
            return GetAsync<AdminPolicyDto>(GetAdminPolicyUri(policyID)).Then(result => result.ToEntity());
        }

        public Task<long> CreateAdminPolicyAsync(Sync.Common.Entities.Policies.AdminPolicy policy)
        {
            Guard.NotNull(policy, "policy");

            // The new ID is read from the echoed response body. If the body has no ID,
            // GetValueOrDefault returns 0 rather than failing.
            return PostAsync<AdminPolicyDto, AdminPolicyDto>(GetAdminPolicyContainerUri(), policy.ToDto())
                .Then(result => result.ID.GetValueOrDefault());
        }

        public Task UpdateAdminPolicyAsync(Sync.Common.Entities.Policies.AdminPolicy policy)
        {
            Guard.NotNull(policy, "policy");
            // The ID is required because it becomes the last URI segment.
            Guard.NotNull(policy.ID, "policy", "policy.ID != null");

            var policyID = policy.ID.GetValueOrDefault();

            // make sure we are not sending the ID explicitly in the body
            var dto = policy.ToDto();
            dto.ID = null;

            return PutAsync(GetAdminPolicyUri(policyID), dto);
        }

        public Task DeleteAdminPolicyAsync(long policyID)
        {
            return DeleteAsync(GetAdminPolicyUri(policyID));
        }

        public Task<ResultWithRevision<EntityPolicy>> GetMergedAdminPolicyAsync(string clientID)
        {
            Guard.NotNullOrEmpty(clientID, "clientID");

            // The untyped GetAsync keeps the response, so both the policy body and the X-Revision
            // header can be read. A missing or non-numeric header faults the task.
            return GetAsync(GetMergedAdminPolicyUri(clientID))
                .Then(response => ReadWithRevisionAsync<DtoPolicy>(response))
                .Then(result => result.ToEntity());
        }

        public Task SendReapplyAdminPolicyCommandAsync(string clientID)
        {
            Guard.NotNullOrEmpty(clientID, "clientID");

            // Posts a command object to the client's commands collection. Only the command type is
            // set, and no response body is read.
            return PostAsync(GetClientCommandContainerUri(clientID),
                new CommandDto
                {
                    Type = CommandTypeDto.ReapplyAdminPolicy
                });
        }

        public Task<EntityPolicy> GetEffectiveClientPolicyAsync(string clientID)
        {
            Guard.NotNullOrEmpty(clientID, "clientID");

            return GetAsync<DtoPolicy>(GetEffectiveClientPolicyUri(clientID))
                .Then(result => result.ToEntity());
        }

        public Task UpdateEffectiveClientPolicyAsync(string clientID, EntityPolicy policy)
        {
            Guard.NotNullOrEmpty(clientID, "clientID");
            Guard.NotNull(policy, "policy");

            // Replaces the client's effective policy with a PUT of the whole DTO. Unlike the
            // admin-policy update, no ID is cleared.
            return PutAsync(GetEffectiveClientPolicyUri(clientID), policy.ToDto());
        }

        public Task<ResultWithRevision<ServerTask>> CreateServerTaskAsync(ServerTask task)
        {
            Guard.NotNull(task, "task");

            // The response is kept so the created task is returned together with the revision from
            // its header.
            return PostAsync(GetUserTaskContainerUri(), task.ToDto())
                .Then(response => ReadWithRevisionAsync<ServerTaskDto>(response))
                .Then(result => result.ToEntity());
        }

        public Task<ResultWithRevision<ServerTask>> GetServerTaskAsync(long taskID)
        {
            return GetAsync(GetUserTaskUri(taskID))
                .Then(response => ReadWithRevisionAsync<ServerTaskDto>(response))
                .Then(result => result.ToEntity());
        }

        public Task<ResultWithRevision<IEnumerable<ServerTask>>> GetServerTasksAsync(ServerTaskQuery taskQuery)
        {
            Guard.NotNull(taskQuery, "taskQuery");

            // Types and Statuses are enumerated with Any, so they must not be null. Each filter is
            // added only when it has entries.
            var paramters = CreateQueryStringParameterCollection();

            if (taskQuery.Types.Any())
            {
                // Values are comma-joined enum member values. For example, two requested types
                // give types=<first>,<second> in one parameter.
                paramters["types"] = string.Join(",",
                    taskQuery.Types.Select(type => type.ToDto().GetEnumMemberValue()));
            }

            if (taskQuery.Statuses.Any())
            {
                paramters["statuses"] = string.Join(",",
                    taskQuery.Statuses.Select(status => status.ToDto().GetEnumMemberValue()));
            }

            // client_id is sent only for a non-empty ClientID. Otherwise tasks are not filtered by
            // client.
            if (!string.IsNullOrEmpty(taskQuery.ClientID))
            {
                paramters["client_id"] = taskQuery.ClientID;
            }

            // The revision header of the list response is paired with the whole converted list,
            // not with each task.
            var uri = string.Format("{0}?{1}", GetUserTaskContainerUri(), paramters);
            return GetAsync(uri)
                .Then(response => ReadWithRevisionAsync<ListResultDto<ServerTaskDto>>(response))
                .Then(result => result.ToEntity());
        }
        
        public Task<ResultWithRevision<EntityFileLock>> LockFile(string fileID, bool strict = false)
        {
            Guard.NotNullOrEmpty(fileID, "fileID");

            // Locking is a PUT of a lock DTO whose IsStrict flag defaults to false. The returned
            // lock comes with the revision from the response header.
            return PutAsync(GetFileLockUri(fileID), new DtoFileLock { IsStrict = strict })
                .Then(response => ReadWithRevisionAsync<DtoFileLock>(response))
                .Then(result => result.ToEntity());
        }

        public Task<long> UnlockFile(string fileID)
        {
            Guard.NotNullOrEmpty(fileID, "fileID");

            // Only the revision from the DELETE response's X-Revision header is returned, and the
            // body is ignored. The Func wrapper passes Then a synchronous mapping from response to
            // long.
            return DeleteAsync(GetFileLockUri(fileID)).Then(new Func<HttpResponseMessage, long>(ParseRevisionHeader));
        }

        public Task<EntityExplicitPermission> CreateExplicitPermission(PostExplicitPermissionRequest request)
        {
            Guard.NotNull(request, "request");

            // The file ID comes from the request's FileSystemObjectId and is not guarded here. The
            // created permission is read from the response body.
            return PostAsync<PostExplicitPermissionRequestDto, DtoExplicitPermission>(GetExplicitPermissionsForFileContainerUri(request.FileSystemObjectId), request.ToDto())
                .Then(result => result.ToEntity());
        }

        public Task<EntityExplicitPermission> UpdateExplicitPermission(string permissionID, PatchExplicitPermissionRequest request)
        {
            Guard.NotNullOrEmpty(permissionID, "permissionID");
            Guard.NotNull(request, "request");

            // The file segment comes from the request, while the permission segment comes from the
            // separate permissionID argument.
            return PatchAsync<PatchExplicitPermissionRequestDto, DtoExplicitPermission>(GetExplicitPermissionsForFileUri(request.FileSystemObjectId, permissionID), request.ToDto())
                .Then(result => result.ToEntity());
        }

        public Task<EntityExplicitPermission[]> GetExplicitPermissions(string fileSystemObjectId,
                                                                       Entities.ExplicitPermissions.
                                                                           ExplicitPermissionType type)
        {
            // No argument guards here. The permission type is sent as its string value in the type
            // query parameter.
            var parameters = CreateQueryStringParameterCollection();

            parameters["type"] = type.GetStringValue();

            var uri = string.Format("{0}?{1}", GetExplicitPermissionsForFileContainerUri(fileSystemObjectId), parameters);

            // The body is read with the base Formatter as a permissions DTO and flattened to an
            // array by ToItemsArray.
            return GetAsync(uri)
                .Then(result => result.ReadAsync<ServiceClients.Common.Dtos.ExplicitPermissions.ExplicitPermissionsDto>(Formatter))
                .Then(result => result.ToItemsArray());
        }

        public Task DeleteExplicitPermission(string fileSystemObjectID, string permissionID)
        {
            Guard.NotNullOrEmpty(fileSystemObjectID, "fileSystemObjectID");
            Guard.NotNullOrEmpty(permissionID, "permissionID");

            return DeleteAsync(GetExplicitPermissionsForFileUri(fileSystemObjectID, permissionID));
        }

        public Task UpdateOrganizationAsync(Sync.Common.Utils.ValueChange<Sync.Common.Entities.Organizations.Organization> organizationChange)
        {
            Guard.NotNull(organizationChange, "organizationChange");
            // The old organization's ID must be set. The URI still uses
            // Configuration.OrganizationID, not this ID.
            Guard.NotNull(organizationChange.OldValue.ID, "organizationChange", "organizationChange.OldValue.ID != null");

            // The PATCH body holds both the old and new organization DTOs as a value change, not
            // just the new state.
            return PatchAsync(GetOrganizationUri(), 
                    new ValueChange<ServiceClients.Common.Dtos.Organizations.OrganizationDto>(
                        organizationChange.OldValue.ToDto(),
                        organizationChange.NewValue.ToDto()));
        }

        protected override HttpClient CreateHttpClient()
        {
            // Headers go on DefaultRequestHeaders, so every request from this client carries the
            // bearer token and X-Client-ID taken from Configuration when the client is created.
            var httpClient = base.CreateHttpClient();

            httpClient.DefaultRequestHeaders.Authorization = AuthHeaderHelper.CreateBearerAuthHeader(Configuration.Token);
            httpClient.DefaultRequestHeaders.Add("X-Client-ID", Configuration.ClientID);

            return httpClient;
        }
        
        protected override ServiceErrorHandler CreateErrorHandler()
        {
            // Supplies the error handler the base class uses for failed responses.
            return new MetadataServiceErrorHandler();
        }

        private static long ParseRevisionHeader(HttpResponseMessage response)
        {
            // A missing header and an unparsable value throw different InvalidResponseException
            // messages. For example, "42" returns 42, while "abc" or a number beyond long's range
            // throws.
            var headerValue = response.GetHeaderValue(RevisionHeaderName);

            if (headerValue == null)
            {
                throw new InvalidResponseException(string.Format("{0} header is missing.", RevisionHeaderName));
            }

            long revision;

            if (!long.TryParse(headerValue, out revision))
            {
                throw new InvalidResponseException(string.Format("{0} header contains invalid value.", RevisionHeaderName));
            }

            return revision;
        }

        private Task<ResultWithRevision<TResult>> ReadWithRevisionAsync<TResult>(HttpResponseMessage response)        
        {
            // The body is read first and the header is parsed in the continuation, so a bad header
            // fails the task even when the body was read correctly.
            return response.ReadAsync<TResult>(Formatter)
                           .Then(result => new ResultWithRevision<TResult>(result, ParseRevisionHeader(response)));
        }

        private string GetOrganizationUri()
        {
            // Root of every URI. For example, an organization ID 7 and user identity u1 give
            // organizations/7/users/u1/files.
            return string.Format("organizations/{0}", Configuration.OrganizationID);
        }

        private string GetUserContainerUri()
        {
            return string.Format("{0}/users", GetOrganizationUri());
        }

        private string GetUserUri()
        {
            // The user identity is inserted as given. Only file IDs and tags pass through
            // UrlEncode.
            return string.Format("{0}/{1}", GetUserContainerUri(), Configuration.UserIdentity);
        }

        private string GetFileContainerUri()
        {
            return string.Format("{0}/files", GetUserUri());
        }

        private string GetFileUri(string fileID)
        {
            // UrlEncode keeps IDs with reserved characters inside one path segment. For example,
            // "a b" becomes "a+b", and "x/y" becomes "x%2fy".
            return string.Format("{0}/{1}", GetFileContainerUri(), HttpUtility.UrlEncode(fileID));
        }

        private string GetTagUri(string fileID, string tag)
        {
            return string.Format("{0}/tags/{1}", GetFileUri(fileID), HttpUtility.UrlEncode(tag));
        }

        private string GetFileLockUri(string fileID)
        {
            return string.Format("{0}/lock", GetFileUri(fileID));
        }

        private string GetExplicitPermissionsForFileContainerUri(string fileID)
        {
            return string.Format("{0}/explicit_permissions", GetFileUri(fileID));
        }

        private string GetExplicitPermissionsForFileUri(string fileID, string permissionID)
        {
            // The permission ID is appended without encoding, unlike the file ID before it.
            return string.Format("{0}/{1}", GetExplicitPermissionsForFileContainerUri(fileID), permissionID);
        }

        private string GetAdminPolicyContainerUri()
        {
            return string.Format("{0}/policies", GetOrganizationUri());
        }

        private string GetAdminPolicyUri(long policyID)
        {
            // Policy IDs are longs, so they need no encoding. For example, 15 gives
            // organizations/<org>/policies/15.
            return string.Format("{0}/{1}", GetAdminPolicyContainerUri(), policyID);
        }

        private string GetClientContainerUri()
        {
            return string.Format("{0}/clients", GetOrganizationUri());
        }

        private string GetClientUri(string clientID)
        {
            // Client IDs are appended without encoding. The merged_policy, effective_policy and
            // commands URIs all extend this path.
            return string.Format("{0}/{1}", GetClientContainerUri(), clientID);
        }

        private string GetMergedAdminPolicyUri(string clientID)
        {
            return string.Format("{0}/merged_policy", GetClientUri(clientID));
        }

        private string GetEffectiveClientPolicyUri(string clientID)
        {
            return string.Format("{0}/effective_policy", GetClientUri(clientID));
        }

        private string GetClientCommandContainerUri(string clientID)
        {
            return string.Format("{0}/commands", GetClientUri(clientID));
        }

        private string GetUserTaskContainerUri()
        {
            // Tasks sit under the user, not under the client. Filtering by client is done with the
            // client_id query parameter.
            return string.Format("{0}/tasks", GetUserUri());
        }

        private string GetUserTaskUri(long taskID)
        {
            return string.Format("{0}/{1}", GetUserTaskContainerUri(), taskID);
        }
    }
}
