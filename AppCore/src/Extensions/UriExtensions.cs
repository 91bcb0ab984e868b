/*
 * Parses a URI's query string into a dictionary; a null URI or a blank query gives an empty
 * dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace AppCore.Extensions
{
    public static class UriExtensions
    {
        public static IDictionary<string, string> GetQueryStringDictionary(this Uri uri)
        {
            if (uri == null) return new Dictionary<string, string>();

            var query = uri.Query.TrimStart('?');
            if (string.IsNullOrWhiteSpace(query)) return new Dictionary<string, string>();

            // Each part splits at its first '=' only. Values are unescaped but keys are not, and a
            // part with no '=' maps to an empty string. Example: "?a=1&b=x%3Dy&c" gives a="1",
            // b="x=y" and c="". A repeated key makes ToDictionary throw ArgumentException.
            return query.Split('&').Select(part => part.Split(new[] { '=' }, 2)).ToDictionary(pair => pair[0], pair => pair.Length > 1 ? Uri.UnescapeDataString(pair[1]) : string.Empty);
        }
    }
}
