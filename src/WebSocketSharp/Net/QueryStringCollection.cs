/*
 * Renders the collection as a query string, writing each key with its value as key=value pairs
 * joined by ampersands.
 */
using System.Text;

namespace WebSocketSharp.Net {
    internal sealed class QueryStringCollection : NameValueCollection2 {

        public QueryStringCollection()
        {
        }

        public override string ToString()
        {
            if (Count == 0)
                return string.Empty;

            var builder = new StringBuilder();
            foreach (string key in AllKeys)
            {
                builder.Append(string.Format("{0}={1}&", key, this[key]));
            }

            // Drops the trailing ampersand: keys a=1 and b=2 build a=1&b=2& and end as a=1&b=2.
            if (builder.Length > 0)
                builder.Length--;

            return builder.ToString();
        }
    }
}
