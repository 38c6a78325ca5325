/*
 * Converts a ServiceConfiguration to and from a flat form that holds the pod id and nine endpoint
 * addresses as strings. FromEntity turns each Uri into text with ToString, and ToEntity rebuilds
 * each Uri from that text. A round trip therefore gives back Uris parsed from their string forms.
 */
using System;

namespace Sync.Desktop.Core.Configuration.Impl.Local
{
    public class ServiceConfigurationDto
    {
        public String PodId { get; set; }
        public String AuthServiceUrl { get; set; }
        public String DataServiceUrl { get; set; }
        public String MetadataServiceUrl { get; set; }
        public String StorageServiceUrl { get; set; }
        public String DiagnosticServiceUrl { get; set; }
        public String UpdateServiceUrl { get; set; }
        public String KmsUrl { get; set; }
        public String MessageBusUrl { get; set; }
        public String WebAppUrl { get; set; }

        public static ServiceConfigurationDto FromEntity(ServiceConfiguration serviceConfiguration)
        {
            // A null entity gives a null result instead of an exception, so callers of FromEntity
            // must handle null.
            if (serviceConfiguration == null)
            {
                return null;
            }
            // Each Uri property is dereferenced, so a non-null entity with any null Uri throws
            // NullReferenceException.
            return new ServiceConfigurationDto
            {
                PodId = serviceConfiguration.PodId,
                AuthServiceUrl = serviceConfiguration.AuthServiceUri.ToString(),
                DataServiceUrl = serviceConfiguration.DataServiceUri.ToString(),
                MetadataServiceUrl = serviceConfiguration.MetadataServiceUri.ToString(),
                StorageServiceUrl = serviceConfiguration.StorageServiceUri.ToString(),
                DiagnosticServiceUrl = serviceConfiguration.DiagnosticServiceUri.ToString(),
                UpdateServiceUrl = serviceConfiguration.UpdateServiceUri.ToString(),
                KmsUrl = serviceConfiguration.KmsUri.ToString(),
                MessageBusUrl = serviceConfiguration.MessageBusUri.ToString(),
                WebAppUrl = serviceConfiguration.WebAppUri.ToString(),
            };
        }

        /// <summary>
        /// The Uri constructor throws on a null or malformed string, so a DTO with any missing or
        /// invalid address cannot be converted; PodId is passed through unchecked.
        /// </summary>
        public ServiceConfiguration ToEntity()
        {
            return new ServiceConfiguration(
                PodId,
                new Uri( AuthServiceUrl),
                new Uri(DataServiceUrl),
                new Uri(MetadataServiceUrl),
                new Uri(StorageServiceUrl),
                new Uri(DiagnosticServiceUrl),
                new Uri(UpdateServiceUrl),
                new Uri(KmsUrl),
                new Uri(MessageBusUrl),
                new Uri(WebAppUrl)
            );
        }

    }
}
