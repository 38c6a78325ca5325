/*
 * Fetches one KMS key with an authenticated GET on key/{keyId}. ProcessResponse reads the JSON
 * body into GetKeyInfoResponseDto, then decodes the hex material into bytes for a KmsKeyInfo.
 */
using System.IO;
using Sync.Common.Utils.Cryptography;
using Sync.Server.WebServices.StorageService.Client.Common.Impl;
using Sync.Server.WebServices.StorageService.Client.KmsService.Impl.Dto;

namespace Sync.Server.WebServices.StorageService.Client.KmsService.Impl
{
    public class GetFileKeyInfoRequest : RequestWithToken<KmsKeyInfo>
    {
        private readonly string keyId;

        public GetFileKeyInfoRequest(System.Uri baseUri, string keyId)
            : base(baseUri)
        {
            this.keyId = keyId;
        }

        protected override RequestMethod Method
        {
            get { return RequestMethod.Get; }
        }

        protected override TraceOptions TraceOptions
        {
            // The flags name the request body and the headers, and set no response flag.
            get { return TraceOptions.RequestBody | TraceOptions.Headers; }
        }

        protected override KmsKeyInfo ProcessResponse(HttpWebResponseWrapper httpResponse, Stream responseStream)
        {
            var response = JsonSerializationHelper.DeserializeFromStream<GetKeyInfoResponseDto>(responseStream);
            // The hex material becomes raw bytes here, so callers of KmsKeyInfo never see the hex
            // form.
            return new KmsKeyInfo(response.ID, response.Version, ByteArrayHelper.GetByteFromHex(response.KeyMaterial));
        }

        protected override System.Uri GetUri()
        {
            // The id goes into the path as is; keyId "k1" gives the relative path key/k1.
            return GetUriFromRelative(string.Format("key/{0}", keyId));
        }
    }
}
