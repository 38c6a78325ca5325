/*
 * Fetches the token's user from the user endpoint and maps the JSON reply, including the default
 * key id, into a UserInfo.
 */
using System;
using System.IO;
using Sync.Server.WebServices.Common.Dto.Converters;
using Sync.Server.WebServices.StorageService.Client.Common.Impl;
using Sync.Server.WebServices.StorageService.Client.ContactService.Impl.Dto;

namespace Sync.Server.WebServices.StorageService.Client.ContactService.Impl
{
    /// <summary>
    /// GET user: the signed-in user's information.
    /// </summary>
    public class GetUserInfoRequest : RequestWithToken<UserInfo>
    {
        public GetUserInfoRequest(Uri baseUri)
            : base(baseUri)
        {
        }

        protected override RequestMethod Method
        {
            get { return RequestMethod.Get; }
        }

        protected override Uri GetUri()
        {
            return GetUriFromRelative(UriPart.User);
        }

        protected override UserInfo ProcessResponse(HttpWebResponseWrapper httpResponse, Stream responseStream)
        {
            var dto = JsonSerializationHelper.DeserializeFromStream<GetUserInfoResponseDto>(responseStream);
            // A missing organization id becomes 0 through GetValueOrDefault, and the contact type
            // is converted from its dto form to the entity enum.
            return new UserInfo(dto.Identity, dto.Email, dto.DisplayName, dto.OrganizationID.GetValueOrDefault(), dto.Type.ToEntity(), dto.DefaultKeyID);
        }
    }
}
