/*
 * Fixed set of values that a service client sends its requests with. The private setters are
 * assigned only in the constructor, so a configuration does not change after creation. ClientInfo,
 * however, is a shared reference.
 */
using System;

namespace Sync.Server.WebServices.StorageService.Client.Common.Configuration
{
    /// <summary>
    /// The settings a service client sends its requests with.
    /// </summary>
    public class ServiceClientConfiguration
    {
        public ServiceClientConfiguration(Uri baseUri, TimeSpan requestTimeout, TimeSpan keepAlivePeriod, Sync.Common.Entities.Client clientInfo, string customizationID)
        {
            // Every argument is stored as given, including null or zero.
            BaseUri = baseUri;
            RequestTimeout = requestTimeout;
            KeepAlivePeriod = keepAlivePeriod;
            ClientInfo = clientInfo;
            CustomizationID = customizationID;
        }

        public Uri BaseUri { get; private set; }

        public TimeSpan RequestTimeout { get; private set; }

        public TimeSpan KeepAlivePeriod { get; private set; }

        public Sync.Common.Entities.Client ClientInfo { get; private set; }

        public string CustomizationID { get; private set; }
    }
}
