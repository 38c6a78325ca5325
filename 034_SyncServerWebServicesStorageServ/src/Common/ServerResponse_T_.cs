namespace Sync.Server.WebServices.StorageService.Client.Common
{
    /// <summary>
    /// A server response carrying typed data.
    /// </summary>
    public class ServerResponse<T> : ServerResponse
    {
        public ServerResponse(long? revision, T data)
            : base(revision, data)
        {
        }

        public new T Data
        {
            get { return (T)base.Data; }
        }
    }
}
