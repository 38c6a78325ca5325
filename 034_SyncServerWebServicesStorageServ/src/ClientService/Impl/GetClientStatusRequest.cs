/*
 * Authenticated HEAD to the relative "client_status" path that tells whether the server wants this
 * client wiped. A 403 whose parsed error code is WipeRequested maps to ClientStatus.WipeRequested,
 * and any other reply maps to Ok. ProcessError swallows WipeRequestedException so that this
 * expected answer is not raised as a failure. Nothing is traced.
 */
using System;
using System.IO;
using System.Net;
using Sync.Server.WebServices.StorageService.Client.Common.Exceptions;
using Sync.Server.WebServices.StorageService.Client.Common.Impl;

namespace Sync.Server.WebServices.StorageService.Client.ClientService.Impl
{
    public class GetClientStatusRequest : RequestWithToken<ClientStatus>
    {
        public GetClientStatusRequest(Uri baseUri)
            : base(baseUri)
        {
        }

        protected override RequestMethod Method
        {
            get { return RequestMethod.Head; }
        }

        protected override TraceOptions TraceOptions
        {
            get { return TraceOptions.None; }
        }

        protected override Uri GetUri()
        {
            return GetUriFromRelative("client_status");
        }

        protected override ClientStatus ProcessResponse(HttpWebResponseWrapper httpResponse, Stream responseStream)
        {
            // httpResponse is checked for null before its status code is read.
            if (httpResponse != null && httpResponse.StatusCode == HttpStatusCode.Forbidden)
            {
                StorageServiceErrorCode? errorCode = RequestHelpers.ParseErrorCode(httpResponse);

                if (errorCode == StorageServiceErrorCode.WipeRequested)
                {
                    return ClientStatus.WipeRequested;
                }
            }

            // A 403 with any other error code, or with none, also ends here as Ok.
            return ClientStatus.Ok;
        }

        protected override void ProcessError(ServiceException exception)
        {
            if (!(exception is WipeRequestedException))
            {
                // Every exception other than WipeRequestedException goes to the base handler
                // unchanged.
                base.ProcessError(exception);
            }
        }
    }
}
