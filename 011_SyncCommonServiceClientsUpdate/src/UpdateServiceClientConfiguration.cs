/*
 * Adds to the shared service client settings the certificates that UpdateServiceClient passes to
 * UpdateManifest.LoadManifest when reading a manifest. The base URI, timeout, User-Agent and
 * optional proxy go to the base class.
 */
using Sync.Common.ServiceClients.Common;
using System;
using System.Net;
using System.Security.Cryptography.X509Certificates;

namespace Sync.Common.ServiceClients.Update
{
    public class UpdateServiceClientConfiguration : ServiceClientConfiguration
    {
        public UpdateServiceClientConfiguration(Uri baseUri,
                                                TimeSpan timeout,
                                                string userAgent,
                                                X509Certificate2[] acceptedManifestsCertificates,
                                                IWebProxy proxy = null)
            : base(baseUri, timeout, userAgent, proxy)
        {
            AcceptedManifestsCertificates = acceptedManifestsCertificates;
        }

        /// <summary>
        /// Holds the caller's array itself, so later changes to that array are visible here.
        /// </summary>
        public X509Certificate2[] AcceptedManifestsCertificates { get; private set; }
    }
}
