/*
 * Fetches the retention policy for one identity. GetUri appends the identity to "info/", the
 * request is sent as a token-bearing GET, and ProcessResponse turns the returned JSON into a
 * UserPolicy.
 */
namespace Sync.Server.WebServices.StorageService.Client.StorageService.Impl.Info
{
    using System;
    using System.IO;

    using Sync.Common.Contracts;
    using Sync.Common.Entities;
    using Sync.Common.Entities.Identities;
    using Sync.Server.WebServices.StorageService.Client.Common.Impl;
    using Sync.Server.WebServices.StorageService.Client.StorageService.Impl.Dto;

    public class GetUserPolicyRequest : RequestWithToken<UserPolicy>
    {
        public GetUserPolicyRequest(Uri baseUri, GuidIdentity identity)
            : base(baseUri)
        {
            this.Identity = identity;
        }

        public GuidIdentity Identity { get; private set; }

        protected override RequestMethod Method
        {
            get { return RequestMethod.Get; }
        }

        protected override Uri GetUri()
        {
            // The identity is joined to the string through its ToString output, which becomes the
            // final URI segment.
            return this.GetUriFromRelative("info/" + this.Identity);
        }

        protected override UserPolicy ProcessResponse(HttpWebResponseWrapper httpResponse, Stream responseStream)
        {
            GetInfoResponseDto infoDto = JsonSerializationHelper.DeserializeFromStream<GetInfoResponseDto>(responseStream);
            // Only the version, age, trash and purge fields are copied, and they are passed by
            // position, so their order must match the UserPolicy constructor.
            return new UserPolicy(infoDto.VersionCountLimit, infoDto.VersionAgeLimit, infoDto.TrashedFileAgeLimit, infoDto.PurgeAllowed);
        }
    }
}
