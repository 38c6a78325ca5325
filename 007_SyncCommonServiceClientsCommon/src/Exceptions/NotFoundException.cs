using System.Net;

namespace Sync.Common.ServiceClients.Common.Exceptions
{
    /// <summary>
    /// The requested object does not exist on the service.
    /// </summary>
    public class NotFoundException : ServiceException
    {
        public NotFoundException(HttpStatusCode statusCode, string errorCode, string message)
            : base(statusCode, errorCode, message)
        {
        }
    }
}
