using System.Net;

namespace Sync.Common.ServiceClients.Common.Exceptions
{
    /// <summary>
    /// The service asks this client to wipe its data.
    /// </summary>
    public class WipeRequestedException : ServiceException
    {
        public WipeRequestedException(HttpStatusCode statusCode, string errorCode, string message)
            : base(statusCode, errorCode, message)
        {
        }
    }
}
