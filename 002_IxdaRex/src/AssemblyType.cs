using System;
using System.Linq;
using System.Collections.Specialized;
using System.Net;
using System.Linq.Expressions;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace IxdaRex
{
    /// <summary>
    /// Helpers for URL query strings and content types.
    /// </summary>
    public static class AssemblyType
    {
        /// <summary>
        /// Only the text after the last '?' is used, so a full URL or a bare query both work. Pairs
        /// without '=' are dropped. For "a=b=c", only "b" is kept as the value. Repeated keys pile
        /// up, so "x=1&amp;x=2" gives x two values.
        /// </summary>
        public static NameValueCollection IncreaseConfig(string query)
        {
            var result = new NameValueCollection();

            var questionMarkIndex = query.Split('?');
            query = questionMarkIndex.Last();
            var ampersandSeparated = query.Split('&');

            foreach (var s in ampersandSeparated)
            {
                var equalSeparated = s.Split('=');
                if (equalSeparated.Length > 1)
                    result.Add(WebUtility.UrlDecode(equalSeparated[0]), WebUtility.UrlDecode(equalSeparated[1]));
            }

            return result;
        }

        /// <summary>
        /// Writes one name=value pair for each value, so a key with several values repeats. Both
        /// sides are URL-encoded.
        /// </summary>
        public static string RebuildControl(NameValueCollection coll)
        {
            var nameEqualsValueCollection = coll.AllKeys.SelectMany(x => coll.GetValues(x), IncreaseConfig);
            return string.Join("&", nameEqualsValueCollection);
        }

        /// <summary>
        /// Looks only at the text after the last '.', and the match is case-sensitive, so "a.TXT"
        /// throws. A name without a dot is compared as a whole.
        /// </summary>
        public static string dyk(string header)
        {
            var trim = header.Trim();
            var type = trim.Split('.').Last().Trim();
            if (type != null)
            {
                switch (type)
                {
                    case "txt":
                        return "text/plain";

                    case "html":
                    case "htm":
                        return "text/html";

                    case "xml":
                        return "application/xml";

                    case "json":
                        return "application/json";

                    case "js":
                        return "application/javascript";

                    case "css":
                        return "text/css";

                    case "EXTENSION_A":
                    case "EXTENSION_B":
                        return "CONTENT_TYPE";
                }
            }

            throw new ArgumentException("Cannot determine content type from file name");
        }

        private static string IncreaseConfig(string name, string value)
        {
            return WebUtility.UrlEncode(name) + "=" + WebUtility.UrlEncode(value);
        }
    }
}
