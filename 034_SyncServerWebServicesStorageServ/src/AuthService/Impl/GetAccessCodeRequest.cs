/*
 * Authenticated POST to the relative "code" path that asks the auth service for an access code.
 * The wanted lifetime goes out as a JSON body in whole seconds, and only the code string is taken
 * from the parsed reply. Headers and request body are traced.
 */
using Newtonsoft.Json;
using Sync.Server.WebServices.StorageService.Client.AuthService.Impl.Dto;
using Sync.Server.WebServices.StorageService.Client.Common.Impl;
using System;
using System.IO;

namespace Sync.Server.WebServices.StorageService.Client.AuthService.Impl
{
    public class GetAccessCodeRequest : RequestWithToken<string>
    {
        public GetAccessCodeRequest(Uri baseUri, TimeSpan expirationPeriod) : base(baseUri)
        {
            ExpirationPeriod = expirationPeriod;
        }

        public TimeSpan ExpirationPeriod { get; private set; }

        protected override RequestMethod Method
        {
            get { return RequestMethod.Post; }
        }

        protected override string ContentType
        {
            get { return RequestContentType.Json; }
        }

        protected override TraceOptions TraceOptions
        {
            get { return TraceOptions.Headers | TraceOptions.RequestBody; }
        }

        protected override Uri GetUri()
        {
            return GetUriFromRelative("code");
        }

        protected override void WriteRequestBody(Stream stream)
        {
            JsonSerializationHelper.SerializeToStream(
                stream,
                new GetAccessCodeRequestDto()
                {
                    ExpirationPeriod = (long)ExpirationPeriod.TotalSeconds
                });
        }

        protected override String ProcessResponse(HttpWebResponseWrapper httpResponse, Stream responseStream)
        {
            // The reply's expires_in is parsed along with the code, but only Code is returned.
            return JsonSerializationHelper.DeserializeFromStream<GetAccessCodeResponseDto>(responseStream).Code;
        }
    }
}
