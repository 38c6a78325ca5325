/*
 * Lists permissions with a GET to the permission2 address, either for one item or, when built
 * without a path, for the bare segment. The reply is a JSON array of permission DTOs, which
 * ProcessResponse turns into Permission entities in the same order.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Entities.Permissions;
using Sync.Common.Utils;
using Sync.Server.WebServices.Common.Dto;
using Sync.Server.WebServices.Common.Dto.Converters;
using Sync.Server.WebServices.Common.Dto.Permissions;
using Sync.Server.WebServices.StorageService.Client.Common.Impl;

namespace Sync.Server.WebServices.StorageService.Client.StorageService.Impl.Permissions
{
    public class GetPermissionsRequest : RequestWithToken<Permission[]>
    {
        public GetPermissionsRequest(Uri baseUri, ServerPath itemServerPath)
            : base(baseUri)
        {
            ItemServerPath = itemServerPath;
        }

        /// <summary>
        /// Passes a null path, which GetUri treats as no item.
        /// </summary>
        public GetPermissionsRequest(Uri baseUri)
            : this(baseUri, null)
        {
        }

        public ServerPath ItemServerPath { get; private set; }

        protected override RequestMethod Method
        {
            get { return RequestMethod.Get; }
        }

        protected override Uri GetUri()
        {
            var middlePart = new StringBuilder();
            middlePart.Append("permission2");

            // Without a path the URI ends at permission2.
            if (ItemServerPath != null)
            {
                middlePart.Append(RequestHelpers.EncodeServerPath(ItemServerPath));
            }
            
            return GetUriFromRelative(middlePart.ToString());
        }

        protected override Permission[] ProcessResponse(HttpWebResponseWrapper httpResponse, Stream responseStream)
        {
            var data = JsonSerializationHelper.DeserializeFromStream<PermissionDto[]>(responseStream);
            // The result is sized to the reply, so index i of the output matches index i of the
            // JSON array.
            var result = new Permission[data.Length];

            for (var i = 0; i < data.Length; i++)
            {
                var dto = data[i];
                var permissionLevel = dto.PermissionLevel;

                // A missing link path stays null instead of being wrapped in a ServerPath.
                var linkPath = dto.LinkPath != null
                    ? new ServerPath(dto.LinkPath)
                    : null;

                // ExpirationPeriod is in seconds: a positive value becomes a TimeSpan (86400 gives
                // one day), and 0 or less becomes null. Grantee type and status are converted by
                // ToEntity; the other fields are copied as they are.
                result[i] = new Permission(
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
            }
            return result;
        }
    }
}
