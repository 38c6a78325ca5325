/*
 * Gives the metadata client its own ServiceErrorHandler type, adding nothing beyond the base
 * class.
 */
using System.Net.Http;
using Sync.Common.ServiceClients.Common;
using Sync.Common.Utils;

namespace Sync.Common.ServiceClients.Metadata.Impl
{
    public class MetadataServiceErrorHandler : ServiceErrorHandler
    {
        public MetadataServiceErrorHandler() { }
    }
}
