/*
 * Helpers over a received response: ReadAsync deserializes the body with exactly one formatter,
 * and GetHeaderValue looks a header up first among the response headers and then among the content
 * headers, such as Content-Type.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Threading.Tasks;

namespace Sync.Common.ServiceClients.Common.Utils
{
    public static class HttpResponseMessageExtensions
    {
        public static Task<T> ReadAsync<T>(this HttpResponseMessage response, MediaTypeFormatter formatter)
        {
            return response.Content.ReadAsAsync<T>(new[] { formatter });
        }

        /// <summary>
        /// Gets the first value of a response or content header, or null when there is none.
        /// </summary>
        public static string GetHeaderValue(this HttpResponseMessage response, string name)
        {
            IEnumerable<string> values;

            // Response headers win when a name appears in both places; the content check is
            // skipped when there is no body.
            if (response.Headers.TryGetValues(name, out values) ||
                (response.Content != null && response.Content.Headers.TryGetValues(name, out values)))
            {
                return values.FirstOrDefault();
            }

            return null;
        }
    }
}
