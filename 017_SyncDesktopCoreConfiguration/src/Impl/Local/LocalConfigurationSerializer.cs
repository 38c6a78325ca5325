/*
 * Converts the service configuration and the unified-login URLs to JSON strings and back with
 * Json.NET. The service configuration goes through ServiceConfigurationDto, and the URLs become a
 * plain string array.
 */
using System;
using System.Linq;
using Newtonsoft.Json;

namespace Sync.Desktop.Core.Configuration.Impl.Local
{
    /// <summary>
    /// Turns the parts of the local configuration that are kept as text into JSON and back.
    /// </summary>
    public static class LocalConfigurationSerializer
    {
        public static string SerializeServiceConfiguration(ServiceConfiguration serviceConfiguration)
        {
            // Null in gives null out, so no JSON is produced for a missing configuration.
            return serviceConfiguration == null ? null : JsonConvert.SerializeObject(ServiceConfigurationDto.FromEntity(serviceConfiguration));
        }

        public static ServiceConfiguration DeserializeServiceConfiguration(string serviceConfiguration)
        {
            return JsonConvert.DeserializeObject<ServiceConfigurationDto>(serviceConfiguration).ToEntity();
        }

        public static string SerializeUnifiedLoginExternalUrls(UnifiedLoginExternalUrls unifiedLoginExternalUrls)
        {
            // Each Uri is written through ToString, so two URLs become a JSON array of two
            // strings.
            return unifiedLoginExternalUrls == null ? null : JsonConvert.SerializeObject(unifiedLoginExternalUrls.Urls.Select(url => url.ToString()).ToArray());
        }

        public static UnifiedLoginExternalUrls DeserializeUnifiedLoginExternalUrls(string unifiedLoginExternalUrls)
        {
            // Each stored string is parsed with new Uri, so a string that is not an absolute URI
            // throws UriFormatException.
            return new UnifiedLoginExternalUrls(JsonConvert.DeserializeObject<string[]>(unifiedLoginExternalUrls).Select(url => new Uri(url)));
        }
    }
}
