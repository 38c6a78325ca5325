/*
 * Changes an existing permission on an item with a PATCH to the permission address built by the
 * ItemRequest base. An optional grantee identity goes in the query string. The notification flag
 * and the level go in a JSON body that holds only the values the caller supplied.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Entities.Identities;
using Sync.Common.Entities.Permissions;
using Sync.Common.Utils;
using Sync.Server.WebServices.Common.Dto;
using Sync.Server.WebServices.Common.Dto.Converters;
using Sync.Server.WebServices.StorageService.Client.Common.Impl;
using Sync.Server.WebServices.StorageService.Client.StorageService.Impl.Dto;

namespace Sync.Server.WebServices.StorageService.Client.StorageService.Impl.Permissions
{
    public class PatchPermissionsRequest : ItemRequest<EmptyResponse>
    {
        /// <summary>
        /// All three inputs are optional; a null value is simply not sent.
        /// </summary>
        public PatchPermissionsRequest(Uri baseUri, ServerPath itemServerPath, bool? isGranteeNotified, PermissionLevel? permissionLevel,
            GuidIdentity identity = null)
            : base(baseUri, itemServerPath)
        {
            Identity = identity;
            IsGranteeNotified = isGranteeNotified;
            PermissionLevel = permissionLevel;
        }

        public GuidIdentity Identity { get; private set; }
        public bool? IsGranteeNotified { get; private set; }
        public PermissionLevel? PermissionLevel { get; private set; }

        protected override string ItemTypeUriPart
        {
            get { return "permission"; }
        }

        protected override RequestMethod Method
        {
            get { return RequestMethod.Patch; }
        }

        protected override List<NameValue> GetQueryStringParameters()
        {
            var result = base.GetQueryStringParameters();
            // Without an identity, no grantee parameter is sent.
            if (Identity != null)
            {
                result.Add(new NameValue("grantee", Identity.Value));
            }
            return result;
        }

        protected override void WriteRequestBody(Stream stream)
        {
            // Fields stay null unless set, and the DTO leaves nulls out. Passing only a level
            // sends just the level key; passing neither sends an empty object.
            var dto = new PatchPermissionRequestDto();

            if (IsGranteeNotified.HasValue)
            {
                dto.IsGranteeNotified = IsGranteeNotified.Value;
            }

            if (PermissionLevel.HasValue)
            {
                // The level is converted to its DTO enum before it is written.
                dto.PermissionLevel = PermissionLevel.Value.ToDto();
            }

            JsonSerializationHelper.SerializeToStream(stream, dto);
        }
    }
}
