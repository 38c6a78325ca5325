/*
 * Grants a permission level on an item to a grantee with a PUT. The ItemRequest base builds the
 * address from the permission segment and the item path. The grantee goes into the query string
 * under a key that depends on its identity type, and the level and sync default go into a JSON
 * body. The reply is read as EmptyResponse.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Entities.Identities;
using Sync.Common.Entities.Permissions;
using Sync.Common.Utils;
using Sync.Server.WebServices.StorageService.Client.Common.Impl;
using Sync.Server.WebServices.StorageService.Client.StorageService.Impl.Dto;

namespace Sync.Server.WebServices.StorageService.Client.StorageService.Impl.Permissions {
    public class GrantPermissionRequest : ItemRequest<EmptyResponse> {
        /// <summary>
        /// Protected, so derived request types can read the level.
        /// </summary>
        protected readonly PermissionLevel PermissionLevel;
        private readonly Identity granteeIdentity;
        private readonly bool? isSyncedByDefault;

        public GrantPermissionRequest(Uri baseUri, ServerPath serverPath,
            Identity granteeIdentity, PermissionLevel permissionLevel,
            bool? isSyncedByDefault = null)
            : base(baseUri, serverPath) {
            
            Guard.NotNull(granteeIdentity, "granteeIdentity");

            this.granteeIdentity = granteeIdentity;
            PermissionLevel = permissionLevel;
            this.isSyncedByDefault = isSyncedByDefault;
        }

        /// <summary>
        /// Declares JSON, matching the body that WriteRequestBody writes.
        /// </summary>
        protected override string ContentType {
            get { return "application/json; charset=utf-8"; }
        }

        protected override string ItemTypeUriPart {
            get { return "permission"; }
        }

        protected override RequestMethod Method {
            get { return RequestMethod.Put; }
        }

        protected override List<NameValue> GetQueryStringParameters() {
            var result = base.GetQueryStringParameters();
            // The key follows the runtime type: a GuidIdentity is sent as grantee_identity and an
            // EmailIdentity as grantee_email. Any other Identity subtype adds no grantee
            // parameter.
            if (granteeIdentity is GuidIdentity) {
                result.Add(new NameValue("grantee_identity", granteeIdentity.Value));
            }
            else if (granteeIdentity is EmailIdentity) {
                result.Add(new NameValue("grantee_email", granteeIdentity.Value));
            }

            return result;
        }

        protected override void WriteRequestBody(Stream stream) {
            // ServerFormats turns the level into its server string. A null isSyncedByDefault is
            // left out of the body by the DTO's null handling.
            var dto = new GrantPermissionRequestDto {
                PermissionLevelStr = ServerFormats.ConvertToServerPermissionLevel(PermissionLevel),
                IsSyncedByDefault = isSyncedByDefault
            };
            JsonSerializationHelper.SerializeToStream(stream, dto);
        }
    }
}
