/*
 * Immutable settings that InstallersStorageClient applies to each HttpClient it builds: the
 * timeout, the User-Agent header, and a proxy that is used only when it is not null.
 */
using System;
using System.Net;

namespace Sync.Common.ServiceClients.Update
{
    public class InstallersStorageClientConfiguration
    {
        public InstallersStorageClientConfiguration(TimeSpan timeout, string userAgent, IWebProxy proxy = null)
        {
            Timeout = timeout;
            UserAgent = userAgent;
            Proxy = proxy;
        }

        public TimeSpan Timeout { get; private set; }
        public string UserAgent { get; private set; }
        public IWebProxy Proxy { get; private set; }
    }
}
