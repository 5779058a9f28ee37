using System;

namespace WebSocketSharp.Net {
    /// <summary>
    /// The URL helpers the app takes from this namespace.
    /// </summary>
    public sealed class HttpUtility {

        /// <summary>
        /// Splits a query such as "?a=1&amp;b=x%20y" into its decoded names and values. The
        /// collection's ToString writes them back as "a=1&amp;b=x y". A part without "=" is a name
        /// with an empty value.
        /// </summary>
        public static NameValueCollection2 ParseQueryString(string query)
        {
            var collection = new QueryStringCollection();
            if (string.IsNullOrEmpty(query))
                return collection;

            if (query[0] == '?')
                query = query.Substring(1);

            foreach (string part in query.Split('&'))
            {
                if (part.Length == 0)
                    continue;

                int equal = part.IndexOf('=');
                string name = equal < 0 ? part : part.Substring(0, equal);
                string value = equal < 0 ? string.Empty : part.Substring(equal + 1);
                collection.Add(_Decode(name), _Decode(value));
            }

            return collection;
        }

        private static string _Decode(string text)
        {
            return Uri.UnescapeDataString(text.Replace('+', ' '));
        }
    }
}
