/*
 * HTTP verbs a request can use, chosen through its Method override.
 */
namespace Sync.Server.WebServices.StorageService.Client.Common.Impl
{
    public enum RequestMethod : int
    {
        Get,
        Head,
        Post,
        Put,
        Delete,
        Patch,
    }
}
