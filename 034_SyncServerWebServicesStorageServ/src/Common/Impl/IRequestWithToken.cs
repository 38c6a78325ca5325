/*
 * Extends a request with a settable access token and an InvalidRequestTokenHandler.
 */
namespace Sync.Server.WebServices.StorageService.Client.Common.Impl
{
    public interface IRequestWithToken<TResponse> : IRequest<TResponse>
    {
        string Token { get; set; }

        InvalidRequestTokenHandler InvalidTokenHandler { get; set; }
    }
}
