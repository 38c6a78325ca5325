using System.Net;
using System.Net.Security;
using NLog;

namespace Sync.Desktop.Core.Application.Impl
{
    /// <summary>
    /// Makes the service calls accept only server certificates that validate, and logs the ones that do not.
    /// </summary>
    public static class ServerCertificateValidationHelper
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public static void ConfigureServerCertificateValidation()
        {
            ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) =>
            {
                if (sslPolicyErrors == SslPolicyErrors.None)
                {
                    return true;
                }

                Logger.Warn("Server certificate '{0}' is not valid: {1}.", certificate != null ? certificate.Subject : null, sslPolicyErrors);
                return false;
            };
        }
    }
}
