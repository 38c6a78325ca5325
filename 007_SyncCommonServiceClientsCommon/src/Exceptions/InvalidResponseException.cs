using System;

namespace Sync.Common.ServiceClients.Common.Exceptions
{
    /// <summary>
    /// The service answered with a response the client cannot use.
    /// </summary>
    public class InvalidResponseException : Exception
    {
        public InvalidResponseException(string message)
            : base(message)
        {
        }
    }
}
