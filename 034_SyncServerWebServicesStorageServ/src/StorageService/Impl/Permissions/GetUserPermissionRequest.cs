/*
 * Fetches the permission a single grantee holds, either on an item or, with a null path, on the
 * bare permission segment. The grantee goes into the query string on top of the base parameters.
 * ProcessResponse reduces the reply, a JSON array, to one Permission entity or null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Entities.Identities;
using Sync.Common.Entities.Permissions;
using Sync.Common.Utils;
using Sync.Server.WebServices.Common.Dto;
using Sync.Server.WebServices.Common.Dto.Converters;
using Sync.Server.WebServices.Common.Dto.Permissions;
using Sync.Server.WebServices.StorageService.Client.Common.Impl;


namespace Sync.Server.WebServices.StorageService.Client.StorageService.Impl.Permissions {
    public class GetUserPermissionRequest : RequestWithToken<Permission> {
        public GetUserPermissionRequest(Uri baseUri, ServerPath itemServerPath,
            Identity granteeIdentity)
            : base(baseUri) {
            // Only the grantee is required; the item path may be null.
            Guard.NotNull(granteeIdentity, "granteeIdentity");

            ItemServerPath = itemServerPath;
            GranteeIdentity = granteeIdentity;
        }

        public ServerPath ItemServerPath { get; private set; }
        public Identity GranteeIdentity { get; private set; }

        protected override RequestMethod Method {
            get { return RequestMethod.Get; }
        }

        protected override Uri GetUri() {
            var uri = new StringBuilder();
            uri.Append("permission");
            if (ItemServerPath != null) {
                uri.Append(RequestHelpers.EncodeServerPath(ItemServerPath));
            }
            return GetUriFromRelative(uri.ToString());
        }

        protected override List<NameValue> GetQueryStringParameters() {
            var result = base.GetQueryStringParameters();
            // Appends to the base list, so the base parameters are kept. The grantee is sent as
            // the identity's raw Value.
            result.Add(new NameValue("grantee", GranteeIdentity.Value));
            return result;
        }
        

        protected override Permission ProcessResponse(
            HttpWebResponseWrapper httpResponse,
            Stream responseStream) {
            var data = JsonSerializationHelper.DeserializeFromStream<PermissionDto[]>(
                responseStream);

            // A null or empty reply returns null rather than throwing, so callers must check for
            // null.
            if (data == null || !data.Any()) {
                return null;
            }

            // More than one entry is not accepted: a two-element array throws a generic Exception
            // instead of picking one.
            if (data.Count() > 1) {
                throw new Exception("Internal error");
            }

            var dto = data.First();
            var permissionLevel = dto.PermissionLevel;

            var linkPath = dto.LinkPath != null
                ? new ServerPath(dto.LinkPath)
                : null;

            // Uses the same mapping as GetPermissionsRequest. Expiration seconds above 0 become a
            // TimeSpan (600 gives ten minutes), and anything else becomes null. Grantee type and
            // status are converted by ToEntity.
            var result = new Permission(
                new ServerPath(dto.Path),
                dto.EntryType,
                dto.Identity,
                permissionLevel,
                dto.IsLinked,
                dto.IsSyncedByDefault,
                linkPath,
                dto.OwnerDisplayName,
                dto.GranteeDisplayName,
                dto.ExpirationPeriod > 0
                    ? TimeSpan.FromSeconds(dto.ExpirationPeriod)
                    : (TimeSpan?) null,
                dto.Password,
                dto.CreationDate,
                dto.IsDirect,
                dto.GranteeType.ToEntity(),
                dto.GranteeStatus.ToEntity(),
                dto.IsInheritedFromGroup,
                dto.IsGranteeNotified
                );

            return result;
        }
    }
}
