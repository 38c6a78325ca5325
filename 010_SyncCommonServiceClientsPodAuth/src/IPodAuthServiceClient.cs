using System.Threading.Tasks;
using Sync.Common.ServiceClients.Common;

namespace Sync.Common.ServiceClients.PodAuth
{
    using System.Net;

    public interface IPodAuthServiceClient : IServiceClientInitializer<ServiceClientConfiguration>
    {
        /// <summary>
        /// Gets the access code
        /// </summary>
        /// <param name="accessCodeRequest">access code configuration</param>
        /// <returns>Access code response</returns>
        Task<AccessCodeResponse> GetAccessCodeAsync(AccessCodeRequest<NetworkCredential> accessCodeRequest);
        
        /// <summary>
        /// Gets the access code. 
        /// </summary>
        /// <param name="accessCodeRequest">access code configuration</param>
        /// <returns>Access code response</returns>
        Task<AccessCodeResponse> GetAccessCodeAsync(AccessCodeRequest<string> accessCodeRequest);

        /// <summary>
        /// Receives and API token, based on the provided access code
        /// </summary>
        /// <param name="tokenRequest">token generation configuration</param>
        /// <returns>The token</returns>
        Task<TokenResponse> GetTokenAsync(TokenRequest tokenRequest);

        /// <summary>
        /// Receives and API token, for the Weblink specific user
        /// </summary>
        /// <param name="tokenRequest">token generation configuration</param>
        /// <returns>The token</returns>
        Task<TokenResponse> GetWeblinkTokenAsync(WeblinkTokenRequest tokenRequest);
    }
}
