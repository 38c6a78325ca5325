/*
 * Lists the unlock requests for one lock holder. A token-bearing GET goes to "unlock_requests"
 * with locker_identity in the query string. The JSON array in the reply is mapped element by
 * element into UnlockRequest objects.
 */
namespace Sync.Server.WebServices.StorageService.Client.StorageService.Impl.UnlockRequests
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    using Sync.Common.Contracts;
    using Sync.Common.Entities;
    using Sync.Common.Entities.Identities;
    using Sync.Common.Utils;
    using Sync.Server.WebServices.StorageService.Client.Common.Impl;
    using Sync.Server.WebServices.StorageService.Client.StorageService.Impl.Dto;

    // ReSharper disable once InconsistentNaming
    public class GetUnlockRequestsRequest : RequestWithToken<UnlockRequest[]>
    {
        public GetUnlockRequestsRequest(Uri baseUri, GuidIdentity lockerIdentity)
            : base(baseUri)
        {
            // Checked up front because GetQueryStringParameters reads LockerIdentity.Value.
            Guard.NotNull(lockerIdentity, "lockerIdentity");
            LockerIdentity = lockerIdentity;
        }

        public GuidIdentity LockerIdentity { get; private set; }

        protected override RequestMethod Method
        {
            get { return RequestMethod.Get; }
        }

        protected override List<NameValue> GetQueryStringParameters()
        {
            List<NameValue> result = base.GetQueryStringParameters();

            result.Add(new NameValue("locker_identity", LockerIdentity.Value));

            return result;
        }

        protected override Uri GetUri()
        {
            // The path is fixed, so the locker is chosen only by the query parameter.
            return GetUriFromRelative("unlock_requests");
        }

        protected override UnlockRequest[] ProcessResponse(HttpWebResponseWrapper httpResponse, Stream responseStream)
        {
            UnlockRequestDto[] unlockRequestsDto = JsonSerializationHelper.DeserializeFromStream<UnlockRequestDto[]>(responseStream);

            // The result array has the same length and order as the reply, so an empty JSON array
            // gives an empty array. Only the path, requester identity and display name are copied.
            var results = new UnlockRequest[ unlockRequestsDto.Length ];
            for (int i = 0; i < unlockRequestsDto.Length; i++)
            {
                UnlockRequestDto unlockRequestDto = unlockRequestsDto[ i ];
                results[ i ] = new UnlockRequest(unlockRequestDto.Path, unlockRequestDto.RequesterIdentity, unlockRequestDto.RequesterDisplayName);
            }

            return results;
        }
    }
}
