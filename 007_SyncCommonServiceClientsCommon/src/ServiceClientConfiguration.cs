/*
 * Holds the settings ServiceClientBase reads when building its HttpClient: base URI, timeout, user
 * agent and an optional proxy, which stays null when omitted so the handler's default proxy is
 * kept.
 */
using System;
using System.Net;
using Sync.Common.Contracts;

namespace Sync.Common.ServiceClients.Common
{
    public class ServiceClientConfiguration
    {
        public ServiceClientConfiguration(Uri baseUri, TimeSpan timeout, string userAgent, IWebProxy proxy = null)
        {
            Guard.NotNull(baseUri, "baseUri");

            this.BaseUri = baseUri;
            this.Timeout = timeout;
            this.UserAgent = userAgent;
            this.Proxy = proxy;
        }

        public Uri BaseUri { get; private set; }

        public TimeSpan Timeout { get; private set; }

        public string UserAgent { get; private set; }

        public IWebProxy Proxy { get; private set; }
    }
}
