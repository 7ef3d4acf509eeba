using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Views
{
    /// <summary>
    /// Query strings as dictionaries and back, for the sign-in window's login link.
    /// </summary>
    public static class UriDictionary
    {
        /// <summary>
        /// Reads <paramref name="query"/> ("a=1&amp;b=2", with or without a leading '?') into a dictionary of
        /// unescaped names and values; a later name replaces an earlier one, a name without '=' has an empty value.
        /// </summary>
        public static Dictionary<string, string> ParseQueryString(string query)
        {
            var result = new Dictionary<string, string>();
            if (string.IsNullOrEmpty(query))
            {
                return result;
            }

            var start = query.IndexOf('?');
            var text = start >= 0 ? query.Substring(start + 1) : query;
            foreach (var pair in text.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var equals = pair.IndexOf('=');
                var name = Unescape(equals >= 0 ? pair.Substring(0, equals) : pair);
                if (name.Length == 0)
                {
                    continue;
                }

                result[name] = equals >= 0 ? Unescape(pair.Substring(equals + 1)) : string.Empty;
            }

            return result;
        }

        /// <summary>
        /// Writes <paramref name="values"/> as a query string with its leading '?' ("?a=1&amp;b=2"), names and values
        /// escaped; empty for no values.
        /// </summary>
        public static string CreateQueryString(IDictionary<string, string> values)
        {
            if (values == null || values.Count == 0)
            {
                return string.Empty;
            }

            var builder = new StringBuilder("?");
            builder.Append(string.Join("&", values.Select(pair =>
                Uri.EscapeDataString(pair.Key) + "=" + Uri.EscapeDataString(pair.Value ?? string.Empty))));
            return builder.ToString();
        }

        private static string Unescape(string text)
        {
            return Uri.UnescapeDataString(text.Replace('+', ' '));
        }
    }
}
