/*
 * Supplies the complete Authorization header value for a request, scheme included.
 */
namespace Sync.Server.WebServices.StorageService.Client.Common.Authentication
{
    public interface IAuthentication
    {
        string GetHeader();
    }
}
