/*
 * Signals a 403 response that asks for a wipe; it carries no error code, only the fixed message.
 */
using System.Net;

namespace Sync.Server.WebServices.StorageService.Client.Common.Exceptions
{
    public class WipeRequestedException : ServiceException
    {
        public WipeRequestedException() : base(HttpStatusCode.Forbidden, null, "Wipe requested.")
        {
        }
    }
}
