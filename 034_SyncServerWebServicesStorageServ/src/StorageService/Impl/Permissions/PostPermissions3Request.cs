namespace Sync.Server.WebServices.StorageService.Client.StorageService.Impl.Permissions
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;

    using Newtonsoft.Json.Linq;

    using Sync.Common.Contracts;
    using Sync.Common.Entities.FileSystem;
    using Sync.Common.Entities.Permissions;
    using Sync.Common.Utils;
    using Sync.Server.WebServices.Common.Dto.Converters;
    using Sync.Server.WebServices.Common.Dto.Permissions;
    using Sync.Server.WebServices.StorageService.Client.Common.Impl;
    using Sync.Server.WebServices.StorageService.Client.StorageService.Impl.Dto;

    /// <summary>
    /// grantee_identity string Identity for the grantee for the share
    /// permission.
    /// 
    /// grantee_type string The type for the grantee of the share permission.
    /// Must be one of either "account" or "external".
    /// 
    /// permission_level string The access level for the grantee for the
    /// share permission. Must be one of either "manage", "consume",
    /// "preview" or "upload".
    /// 
    /// expiration string (optional) The expiration date for the share
    /// permission as an ISO8601 formatted timestamp.
    /// 
    /// block_downloads boolean (optional) Flag indicating whether a
    /// particular share permission should block downloads.
    /// 
    /// password string (optional) Password used to access the content
    /// shared. Password must be at least eight characters and have at least
    /// two of the following character types: lower case, upper case,
    /// numbers and special characters.
    /// </summary>
    public class PostPermissions3Request : RequestWithToken<ShareDialogPermission>
    {
        private const string ExternalGranteeType = "external";

        private readonly string password;

        private readonly bool isDirect;

        public PostPermissions3Request(Uri baseUri, ServerPath path, string password, bool isDirect)
            : base(baseUri)
        {
            Guard.NotNull(path, "path");
            
            this.password = password;
            this.isDirect = isDirect;
            this.ItemServerPath = path;
        }

        public ServerPath ItemServerPath
        {
            get;
            private set;
        }

        protected override RequestMethod Method
        {
            get
            {
                return RequestMethod.Post;
            }
        }

        protected override Uri GetUri()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("permission3");
            builder.Append(RequestHelpers.EncodeServerPath(this.ItemServerPath));
            return GetUriFromRelative(builder.ToString());
        }

        protected override void WriteRequestBody(Stream stream)
        {
            var content = new GrantExternalPermissionRequestDto
                {
                     Password = this.password
                };

            if (this.isDirect)
            {
                content.IsDirect = this.isDirect;
            }

            JsonSerializationHelper.SerializeToStream(stream, content);
        }

        protected override List<NameValue> GetQueryStringParameters()
        {
            var requestParams = base.GetQueryStringParameters();

            // grant an external user to the file or folder.
            requestParams.Add(new NameValue("grantee_type", ExternalGranteeType));

            return requestParams;
        }

        protected override ShareDialogPermission ProcessResponse(HttpWebResponseWrapper httpResponse, Stream responseStream)
        {
            var dto = JsonSerializationHelper.DeserializeFromStream<ShareDialogPermissionDto>(responseStream);

            return new ShareDialogPermission(
                dto.GranteeIdentity,
                dto.PermissionLevel.ToEntity(),
                dto.IsLinked,
                dto.GranteeDisplayName,
                dto.GranteeType.ToEntity(),
                null,
                null,
                dto.GranteeServiceStatus.ToEntity(),
                dto.IsGranteeNotified,
                dto.Password);
        }
    }
}
