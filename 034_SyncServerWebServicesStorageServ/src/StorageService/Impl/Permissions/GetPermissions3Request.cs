/*
 * Fetches one page of share-dialog permissions for an item with a GET request built on the
 * RequestWithToken base. The constructor checks and stores the path and the paging and sorting
 * choices. GetUri turns the path into the permission3 address, and GetQueryStringParameters adds
 * the paging and sorting values. ProcessResponse maps the paged JSON reply into QueryResults of
 * entities. The instance holds only these settings, which cannot be changed after construction.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Sync.Common.Contracts;
using Sync.Common.Entities;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Entities.Paging;
using Sync.Common.Entities.Permissions;
using Sync.Common.Utils;
using Sync.Common.Utils.Extensions;
using Sync.Server.WebServices.Common.Dto;
using Sync.Server.WebServices.Common.Dto.Converters;
using Sync.Server.WebServices.Common.Dto.Permissions;
using Sync.Server.WebServices.StorageService.Client.Common.Impl;

namespace Sync.Server.WebServices.StorageService.Client.StorageService.Impl.Permissions {
    public class GetPermissions3Request : RequestWithToken<QueryResults<ShareDialogPermission>> {
        public GetPermissions3Request(Uri baseUri, ServerPath path, int pageNumber,
            int pageSize, ShareDialogPermissionSortType sortBy,
            SortDirection sortType)
            : base(baseUri) {
            Guard.NotNull(path, "path");
            // Pages count from 1, so a page number of 0 or below is rejected. The page size must
            // also be positive.
            Guard.Requires(pageNumber > 0, "pageNumber");
            Guard.Requires(pageSize > 0, "pageSize");

            ItemServerPath = path;
            PageNumber = pageNumber;
            PageSize = pageSize;
            SortBy = sortBy;
            SortType = sortType;
        }

        public ServerPath ItemServerPath { get; private set; }
        public int PageNumber { get; private set; }
        public int PageSize { get; private set; }
        public ShareDialogPermissionSortType SortBy { get; private set; }
        public SortDirection SortType { get; private set; }

        protected override RequestMethod Method {
            get { return RequestMethod.Get; }
        }

        protected override Uri GetUri() {
            var middlePart = new StringBuilder();
            middlePart.Append("permission3");
            // The encoded path is appended right after the segment name; no separator is added
            // here.
            middlePart.Append(RequestHelpers.EncodeServerPath(ItemServerPath));
            return GetUriFromRelative(middlePart.ToString());
        }

        protected override List<NameValue> GetQueryStringParameters() {
            // Builds a new list instead of extending base.GetQueryStringParameters(), so any
            // parameters the base would add are not sent. Both enums go through ToDto and then
            // GetEnumMemberValue, so the text sent comes from the DTO enums' member values, not
            // from the C# names.
            return new List<NameValue> {
                new NameValue("page_size", PageSize),
                new NameValue("page_number", PageNumber),
                new NameValue("sort_by",
                    SortBy.ToDto().GetEnumMemberValue()),
                new NameValue("sort_type",
                    SortType.ToDto().GetEnumMemberValue()),
            };
        }

        protected override QueryResults<ShareDialogPermission> ProcessResponse(
            HttpWebResponseWrapper httpResponse, Stream responseStream) {
            var res = JsonSerializationHelper
                .DeserializeFromStream<QueryResultsDto<ShareDialogPermissionDto>>(responseStream);

            // Each DTO item is mapped field by field into a ShareDialogPermission, with level,
            // grantee type and service status converted by ToEntity. TotalItemCount is passed
            // through so callers can work out the page count: 45 items at a page size of 20 gives
            // 3 pages.
            return new QueryResults<ShareDialogPermission>(res.Items.Select(
                permissionContract =>
                    new ShareDialogPermission(
                        permissionContract.GranteeIdentity,
                        permissionContract.PermissionLevel.ToEntity(),
                        permissionContract.IsLinked,
                        permissionContract.GranteeDisplayName,
                        permissionContract.GranteeType.ToEntity(),
                        permissionContract.GroupMemberCount,
                        permissionContract.CountOfMembersWithDifferentLevel,
                        permissionContract.GranteeServiceStatus.ToEntity(),
                        permissionContract.IsGranteeNotified,
                        permissionContract.Password)), res.TotalItemCount);
        }
    }
}
