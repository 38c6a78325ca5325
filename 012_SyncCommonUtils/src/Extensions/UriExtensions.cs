/*
 * Appends escaped name=value pairs to a URI's query while keeping the query it already has.
 */
using System;
using System.Collections.Specialized;
using System.Linq;

namespace Sync.Common.Utils.Extensions
{
    public static class UriExtensions
    {
        /// <summary>
        /// Adds the parameters, URL-encoded, to the query of the URI.
        /// </summary>
        public static Uri CombineWithQuery(this Uri uri, NameValueCollection parameters)
        {
            var builder = new UriBuilder(uri);
            // Each key and value is escaped, and a null value becomes empty, giving key=.
            var query = string.Join("&", parameters.AllKeys.Select(key => Uri.EscapeDataString(key) + "=" + Uri.EscapeDataString(parameters[key] ?? string.Empty)));
            // The builder's query text begins with '?', which is trimmed so the pairs join
            // cleanly: "?a=1" plus b="x y" gives a=1&b=x%20y.
            var existing = builder.Query.TrimStart('?');
            builder.Query = existing.Length > 0 ? existing + "&" + query : query;
            return builder.Uri;
        }
    }
}
