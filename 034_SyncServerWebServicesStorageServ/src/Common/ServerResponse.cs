namespace Sync.Server.WebServices.StorageService.Client.Common
{
    /// <summary>
    /// A response of the server: the revision that the server reported in the X-Revision header, and the data.
    /// </summary>
    public class ServerResponse
    {
        public ServerResponse(long? revision, object data)
        {
            Revision = revision;
            Data = data;
        }

        public long? Revision { get; private set; }

        public object Data { get; private set; }
    }
}
