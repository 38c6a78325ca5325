namespace Sync.Server.WebServices.StorageService.Client.Common.Impl
{
    /// <summary>
    /// The response type of requests whose response has no body.
    /// </summary>
    public sealed class EmptyResponse
    {
    }
}
